/*
 * Button subclass exposing a NetworkState State dependency property for its XAML to use; with no
 * metadata registered, it starts at the enum's default value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObdeNix.Controls
{
    /// <summary>
    /// StateButton.xaml 的交互逻辑
    /// </summary>
    public partial class StateButton : Button
    {
        public StateButton()
        {
            InitializeComponent();
        }

        public static DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(NetworkState), typeof(StateButton));
        public NetworkState State
        {
            get { return ((NetworkState)GetValue(StateProperty)); }
            set { SetValue(StateProperty, value); }
        }
    }
}
