using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObdeNix.Controls
{
    /// <summary>
    /// Interaction logic for PelredexComboBox.xaml
    /// </summary>
    public partial class PelredexComboBox : ComboBox
    {
        public PelredexComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both flags are dependency properties so the XAML can trigger on them. They have no
        /// metadata, so both start false.
        /// </summary>
        public static readonly DependencyProperty HasPelredexFocusProperty = DependencyProperty.Register("HasPelredexFocus", typeof(Boolean), typeof(PelredexComboBox));
        public static readonly DependencyProperty IsLightSchemeProperty = DependencyProperty.Register("IsLightScheme", typeof(Boolean), typeof(PelredexComboBox));

        /// <summary>
        /// The drop-down of the system template is painted with the window brush, so the brush is
        /// put in this control's resources under that key.
        /// </summary>
        public static readonly DependencyProperty DropDownBrushProperty = DependencyProperty.Register("DropDownBrush", typeof(Brush), typeof(PelredexComboBox),
            new PropertyMetadata(null, (d, e) => ((PelredexComboBox)d).Resources[SystemColors.WindowBrushKey] = e.NewValue));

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

        public Brush DropDownBrush
        {
            get { return (Brush)GetValue(DropDownBrushProperty); }
            set { SetValue(DropDownBrushProperty, value); }
        }
    }
}
