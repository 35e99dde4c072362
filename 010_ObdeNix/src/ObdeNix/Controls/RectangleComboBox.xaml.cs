/*
 * ComboBox subclass that adds a DefaultContent dependency property of any type, so XAML can bind
 * to it; with no metadata registered, it stays null until set.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObdeNix.Controls
{
    /// <summary>
    /// RectangleComboBox.xaml 的交互逻辑
    /// </summary>
    public partial class RectangleComboBox : ComboBox
    {
        public RectangleComboBox()
        {
            InitializeComponent();
        }

        public static DependencyProperty DefaultContentProperty = DependencyProperty.Register("DefaultContent", typeof(object), typeof(RectangleComboBox));
        public object DefaultContent
        {
            get { return GetValue(DefaultContentProperty); }
            set { SetValue(DefaultContentProperty, value); }
        }
    }
}
