using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdeNix.Controls
{
    /// <summary>
    /// Interaction logic for PelredexSelectable.xaml. A clickable area drawn only by its background
    /// and its content.
    /// </summary>
    public partial class PelredexSelectable : Button
    {
        public PelredexSelectable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both flags are dependency properties so the XAML can trigger on them. They have no
        /// metadata, so both start false.
        /// </summary>
        public static readonly DependencyProperty HasPelredexFocusProperty = DependencyProperty.Register("HasPelredexFocus", typeof(Boolean), typeof(PelredexSelectable));
        public static readonly DependencyProperty IsLightSchemeProperty = DependencyProperty.Register("IsLightScheme", typeof(Boolean), typeof(PelredexSelectable));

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
