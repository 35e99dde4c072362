using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObdeNix.Controls
{
    /// <summary>
    /// Interaction logic for PelredexTextField.xaml. While the text is empty the placeholder is
    /// shown in its own font; while it is not, an active clear button empties it.
    /// </summary>
    public partial class PelredexTextField : TextBox
    {
        public PelredexTextField()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The flags are dependency properties so the XAML can trigger on them. They have no
        /// metadata, so all start false.
        /// </summary>
        public static readonly DependencyProperty HasPelredexFocusProperty = DependencyProperty.Register("HasPelredexFocus", typeof(Boolean), typeof(PelredexTextField));
        public static readonly DependencyProperty IsLightSchemeProperty = DependencyProperty.Register("IsLightScheme", typeof(Boolean), typeof(PelredexTextField));
        public static readonly DependencyProperty IsClearButtonActiveProperty = DependencyProperty.Register("IsClearButtonActive", typeof(Boolean), typeof(PelredexTextField));

        /// <summary>
        /// The font defaults are the system ones, since the template hands them to text elements,
        /// which take no null family or zero size.
        /// </summary>
        public static readonly DependencyProperty PlaceholderContentProperty = DependencyProperty.Register("PlaceholderContent", typeof(object), typeof(PelredexTextField));
        public static readonly DependencyProperty PlaceholderFontFamilyProperty = DependencyProperty.Register("PlaceholderFontFamily", typeof(FontFamily), typeof(PelredexTextField),
            new PropertyMetadata(SystemFonts.MessageFontFamily));
        public static readonly DependencyProperty PlaceholderFontStyleProperty = DependencyProperty.Register("PlaceholderFontStyle", typeof(FontStyle), typeof(PelredexTextField),
            new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty PlaceholderFontSizeProperty = DependencyProperty.Register("PlaceholderFontSize", typeof(double), typeof(PelredexTextField),
            new PropertyMetadata(SystemFonts.MessageFontSize));
        public static readonly DependencyProperty PlaceholderForegroundProperty = DependencyProperty.Register("PlaceholderForeground", typeof(Brush), typeof(PelredexTextField));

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

        public Boolean IsClearButtonActive
        {
            get { return (Boolean)GetValue(IsClearButtonActiveProperty); }
            set { SetValue(IsClearButtonActiveProperty, value); }
        }

        public object PlaceholderContent
        {
            get { return GetValue(PlaceholderContentProperty); }
            set { SetValue(PlaceholderContentProperty, value); }
        }

        public FontFamily PlaceholderFontFamily
        {
            get { return (FontFamily)GetValue(PlaceholderFontFamilyProperty); }
            set { SetValue(PlaceholderFontFamilyProperty, value); }
        }

        public FontStyle PlaceholderFontStyle
        {
            get { return (FontStyle)GetValue(PlaceholderFontStyleProperty); }
            set { SetValue(PlaceholderFontStyleProperty, value); }
        }

        public double PlaceholderFontSize
        {
            get { return (double)GetValue(PlaceholderFontSizeProperty); }
            set { SetValue(PlaceholderFontSizeProperty, value); }
        }

        public Brush PlaceholderForeground
        {
            get { return (Brush)GetValue(PlaceholderForegroundProperty); }
            set { SetValue(PlaceholderForegroundProperty, value); }
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }
    }
}
