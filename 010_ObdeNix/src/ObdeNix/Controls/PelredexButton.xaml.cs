using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdeNix.Controls
{
    /// <summary>
    /// PelredexButton.xaml 的交互逻辑
    /// </summary>
    public partial class PelredexButton : Button
    {
        public PelredexButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both flags are dependency properties so the XAML can trigger on them. They have no
        /// metadata, so both start false. HasPelredexFocus is apart from WPF keyboard focus and
        /// changes only when set.
        /// </summary>
        public static readonly DependencyProperty HasPelredexFocusProperty = DependencyProperty.Register("HasPelredexFocus", typeof(Boolean), typeof(PelredexButton));
        public static readonly DependencyProperty IsLightSchemeProperty = DependencyProperty.Register("IsLightScheme", typeof(Boolean), typeof(PelredexButton));

        public Boolean HasPelredexFocus
        {
            get { return (Boolean)GetValue(HasPelredexFocusProperty); }
            set { SetValue(HasPelredexFocusProperty, value); }
        }

        public Boolean IsLightScheme
        {
            get { return (Boolean)GetValue(IsLightSchemeProperty); }
            set { SetValue(IsLightSchemeProperty, value); }
        }
    }
}
