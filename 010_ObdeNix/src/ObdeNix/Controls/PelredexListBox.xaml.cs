using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdeNix.Controls
{
    /// <summary>
    /// Interaction logic for PelredexListBox.xaml
    /// </summary>
    public partial class PelredexListBox : ListBox
    {
        public PelredexListBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// HasPelredexFocus has no metadata and starts false. The items panel of the XAML stacks
        /// the rows along Orientation, vertical by default.
        /// </summary>
        public static readonly DependencyProperty HasPelredexFocusProperty = DependencyProperty.Register("HasPelredexFocus", typeof(Boolean), typeof(PelredexListBox));
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(PelredexListBox),
            new PropertyMetadata(Orientation.Vertical));

        public Boolean HasPelredexFocus
        {
            get { return (Boolean)GetValue(HasPelredexFocusProperty); }
            set { SetValue(HasPelredexFocusProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }
}
