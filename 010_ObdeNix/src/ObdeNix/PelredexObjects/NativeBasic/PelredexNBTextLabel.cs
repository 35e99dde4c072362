/*
 * Shows read-only text as a WPF Label whose content is a TextBlock, as a leaf in the Pelredex
 * layout model. The constructor sets scheme colors, a default font size of 18 and a LeafModel that
 * measures through Measure. Initialize puts background, padding and alignment on the Label, and
 * font, text, wrapping and trimming on the TextBlock. Measure sizes the text with FormattedText
 * using the TextBlock's typeface, so Initialize must run before layout. DrawControl then applies
 * the measured size and position.
 */
namespace ObdeNix.PelredexObjects.NativeBasic
{
    using Pelredex.GraphicsModel;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;
    using ObdeNix.Data;

    class PelredexNBTextLabel : PelredexNBObject
    {
        /// <summary>
        /// Holds background, padding and content alignment.
        /// </summary>
        Label _textLabel;
        /// <summary>
        /// Holds the text and all font settings; Measure reads its typeface and size.
        /// </summary>
        TextBlock _textBlock;

        /// <summary>
        /// Dark gives a white foreground and every other scheme black. The font size defaults to
        /// 18, and Measure is passed to the LeafModel as its callback.
        /// </summary>
        public PelredexNBTextLabel(PelredexUIColorScheme colorScheme):base(PelredexCode.KCmdTextLabel)
        {
            if (colorScheme == PelredexUIColorScheme.Dark)
            {
                this.ForegroundColor = new PelredexColorBrush(255, 255, 255);
            }
            else
            {
                this.ForegroundColor = new PelredexColorBrush(0, 0, 0);
            }

            this.Background = new PelredexColorBrush(0, 0, 0, 0);
            this.FontSize = 18;
            this._model = new LeafModel(Measure);
        }

        public PelredexNBTextLabel() : this(PelredexUIColorScheme.None)
        {

        }

        public PelredexBrush ForegroundColor { get; set; }

        public PelredexTextAlign TextAlign { get; set; }
        
        public PelredexFontFamily FontFamily { get; set; }

        public ushort FontSize { get; set; }

        public PelredexFontStyle FontStyle { get; set; }

        public string Text { get; set; }

        public bool SingleLine { get; set; }

        public override void Initialize(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _textLabel = new Label();
            _textBlock = new TextBlock();
            // Zero margin and padding on the inner block mean only the Label's Padding adds space,
            // which matches the padding Measure adds around the text.
            _textBlock.Margin = new System.Windows.Thickness(0);
            _textBlock.Padding = new System.Windows.Thickness(0);
            _textLabel.Content = _textBlock;
            _textLabel.Background = Background.GetBrush();
            _textBlock.Foreground = ForegroundColor.GetBrush();
            _textLabel.Padding = new System.Windows.Thickness(Padding.Left, Padding.Top, Padding.Right, Padding.Bottom);

            // Alignment values other than the three listed keep the Label's default.
            switch (TextAlign)
            {
                case PelredexTextAlign.Left:
                    _textLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                    break;
                case PelredexTextAlign.Center:
                    _textLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    break;
                case PelredexTextAlign.Right:
                    _textLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    break;
            }

            _textLabel.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            string fontFamily;
            switch (FontFamily)
            {
                case PelredexFontFamily.Arial:
                    fontFamily = "Arial";
                    break;
                case PelredexFontFamily.Times:
                    fontFamily = "Times New Roman";
                    break;
                case PelredexFontFamily.Courier:
                    fontFamily = "Courier";
                    break;
                default:
                    fontFamily = "Arial";
                    break;
            }
            _textBlock.FontFamily = new System.Windows.Media.FontFamily(fontFamily);

            switch (FontStyle)
            {
                case PelredexFontStyle.BoldItalic:
                case PelredexFontStyle.BoldItalicUnderlined:
                    _textBlock.FontStyle = FontStyles.Italic;
                    _textBlock.FontWeight = FontWeights.Bold;
                    break;
                case PelredexFontStyle.Italic:
                case PelredexFontStyle.ItalicUnderlined:
                    _textBlock.FontStyle = FontStyles.Italic;
                    break;
                case PelredexFontStyle.Bold:
                case PelredexFontStyle.BoldUnderlined:
                    _textBlock.FontWeight = FontWeights.Bold;
                    break;
            }

            // A size of 0 is treated as unset; it is reset to 18 and written back to the property.
            if (FontSize == 0)
            {
                FontSize = 18;
            }
            _textBlock.FontSize = (double)FontSize;

            _textBlock.Text = Text;
            // Text that does not fit is cut with an ellipsis. It wraps across lines unless
            // SingleLine is set.
            _textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            if (SingleLine)
            {
                _textBlock.TextWrapping = TextWrapping.NoWrap;
            }
            else
            {
                _textBlock.TextWrapping = TextWrapping.Wrap;
            }
        }

        /// <summary>
        /// Measures Text (null counts as empty) within the given width, applying a height limit
        /// only when it is positive, and adds the padding on each side. For example, padding of 4
        /// all round with text measuring 100 x 21 gives 108 x 29.
        /// </summary>
        public PelredexSize Measure(PelredexSize size)
        {
            FormattedText formattedText = new FormattedText(
                this.Text ?? string.Empty,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(_textBlock.FontFamily, _textBlock.FontStyle, _textBlock.FontWeight, _textBlock.FontStretch),
                _textBlock.FontSize,
                _textBlock.Foreground);
                if (this.SingleLine)
                {
                    formattedText.MaxLineCount = 1;
                }
                formattedText.Trimming = TextTrimming.CharacterEllipsis;
                formattedText.TextAlignment = System.Windows.TextAlignment.Center;
                formattedText.MaxTextWidth = size.Width;
                if (size.Height > 0)
                {
                    formattedText.MaxTextHeight = size.Height;
                }

                PelredexSize resultSize = new PelredexSize(Padding.Left + formattedText.Width + Padding.Right, Padding.Top + formattedText.Height + Padding.Bottom);
                
                return resultSize;
            }

        /// <summary>
        /// Uses the size and position stored by the layout model, so Measure must have run through
        /// the model first.
        /// </summary>
        public override FrameworkElement DrawControl()
        {
            _textLabel.Width = _model.MeasuredSize.Width;
            _textLabel.Height = _model.MeasuredSize.Height;
            Canvas.SetLeft(_textLabel, _model.Position.X);
            Canvas.SetTop(_textLabel, _model.Position.Y);

            return _textLabel;
        }
    }
}
