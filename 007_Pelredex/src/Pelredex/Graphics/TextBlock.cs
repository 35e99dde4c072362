using System;
using System.Xml.Linq;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Displays a read-only text inside a screen.
    /// </summary>
    /// <QualityBand>Stable</QualityBand>
    public sealed class TextBlock : VisualElement
    {
        /// <summary>
        /// Same scheme as in Shape: these bits choose which optional fields Externalize writes.
        /// </summary>
        private ControlFlags _controlFlags;

        protected override Size MeasureCore(Size availableSize) { throw new NotSupportedException(); }
        protected override Size ArrangeCore(Size finalSize) { throw new NotSupportedException(); }

        #region Enumerators

        /// <summary>
        /// Bit 0x4000 is not used here.
        /// </summary>
        [Flags]
        private enum ControlFlags
        {
            EFlagForegroundColor = 0x8000,
            EFlagTextAlignment = 0x2000,
            EFlagFontFamily = 0x1000,
            EFlagFontSize = 0x0800,
            EFlagFontStyle = 0x0400,
            EFlagText = 0x0200,
            EFlagSingleLine = 0x0100,
            EFlagNone = 0x0000
        }

        #endregion

        #region Public Properties

        Brush _foreground = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Gets or sets the text Foreground brush.
        /// <see cref="Pelredex.Graphics.Brush"/>
        /// </summary>
        /// <seealso cref="Pelredex.Graphics.SolidColorBrush">
        /// SolidColorBrush can be used for setting Foreground color as:
        /// TextBlock.Foreground = new SolidColorBrush(Colors.Red);
        /// </seealso>
        public Brush Foreground
        {
            get
            {
                // We are supposed to return default value if foreground was not set. 
                // Default foreground value depends on the background. :(  
                if ((_controlFlags & ControlFlags.EFlagForegroundColor) != ControlFlags.EFlagForegroundColor)
                {
                    // Without an explicit foreground, the colour follows the painter's scheme:
                    // white unless Light, and black when there is no painter.
                    return GetDefaultForeground();
                } 
                return _foreground;
            }
            set
            {
                SetRedraw(RedrawStrategy.This);

                // Setting value to null implies that we use default value
                if (value != null)
                {
                    _foreground = value;
                    _controlFlags |= ControlFlags.EFlagForegroundColor;
                } else
                {
                    _foreground = new SolidColorBrush(Colors.Black);
                    // Turn off bit
                    _controlFlags &= ~ControlFlags.EFlagForegroundColor;
                  
                }
            }
        }

        // According the backgorund color return contrast foreground
        private Brush GetDefaultForeground()
        {
            if ((Painter != null) && (Painter.UIColorScheme != ColorScheme.Light))
            {
                return new SolidColorBrush(Colors.White);
            } else
            {
                return new SolidColorBrush(Colors.Black);
            }
        }

        string _text = "";

        /// <summary>
        /// Gets or sets the text TextBlock displaying.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {   
                // On Telephone devices we can't apply dirty channel without redrawing all in case we are changing text.
                SetRedraw((Painter != null && Painter.UIModel == (int)PelredexUIModel.Basic) ? RedrawStrategy.Full : RedrawStrategy.Partial);
                _text = value;
            }
        }
        
        TextAlignment _textAlignment;

        /// <summary>
        /// Gets or sets the horizontal alignment of text content.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return _textAlignment; }
            set
            {
                // On Telephone devices we can't apply dirty channel without redrawing all in case we are changing text alignment and we don't know the text length.
                SetRedraw((Painter != null && Painter.UIModel == (int)PelredexUIModel.Basic) ? RedrawStrategy.Full : RedrawStrategy.Partial);
                _textAlignment = value;
                _controlFlags |= ControlFlags.EFlagTextAlignment;
            }
        }

        /// <summary>
        /// This default size is 10, while markup loading falls back to 12.
        /// </summary>
        private Font _font = new Font("Arial",(Breadth)(double)10.0);
        /// <summary>
        /// Gets or sets the Font of the TextBlock. The default is Arial with the size of 10pt and Regular font style.
        /// </summary>
        public Font Font
        {
            get { return _font; }
            set
            {
                // On Telephone devices we can't apply dirty channel without redrawing all in case we are changing text font.
                SetRedraw((Painter != null && Painter.UIModel == (int)PelredexUIModel.Basic) ? RedrawStrategy.Full : RedrawStrategy.Partial);
                _font = value;
                // Setting a font marks family and style as explicit but not size, which is always
                // sent.
                _controlFlags |= ControlFlags.EFlagFontFamily | ControlFlags.EFlagFontStyle;
            }
        }

        public bool SingleLine
        {
            get { return (_controlFlags & ControlFlags.EFlagSingleLine) == ControlFlags.EFlagSingleLine; }
            set
            { 
                if (value) {
                    _controlFlags |= ControlFlags.EFlagSingleLine;
                } else  {
                    _controlFlags &= ~ControlFlags.EFlagSingleLine;
                }
                SetRedraw(RedrawStrategy.This);
            }
        }

        #endregion
       
        #region Constructors

        /// <summary>
        /// Initializes a TextBlock.
        /// </summary>
        public TextBlock()
        {
            _model = new LeafModel(Measure);
        }

        /// <summary>
        /// Initializes a new instance of the TextBlock class with the specified XElement.
        /// </summary>
        /// <param name="xElement">Element representing the serialized state of this UIelement.</param>
        /// <param name="screen">Screen in which this UIelement resides.</param>
        public TextBlock(XElement xElement, Screen screen)
        {
            _model = new LeafModel(Measure);
            Init(xElement, screen);
        }

        private PelredexSize Measure(PelredexSize size)
        {
            if (Painter != null)
            {
                PelredexSize panelSize = new PelredexSize(Painter.PhysicalWidth,Painter.PhysicalHeight);

                // A zero available size on an axis means unbounded, so the text is measured freely
                // along it.
                if (size.Width == 0)
                    size = new PelredexSize(Double.PositiveInfinity, size.Height);
                if (size.Height == 0)
                    size = new PelredexSize(size.Width, Double.PositiveInfinity);
                
                var measured = FontMetrics.Measure(Text, _font, Padding.ApplyTo(new Size(size.Width,size.Height),panelSize), SingleLine, new Size(panelSize.Width,panelSize.Height));
                
                // Padding is added back around the measured text, e.g. text 50 wide with left and
                // right padding of 4 gives 58.
                return new PelredexSize(Padding.Left.GetAbsolute(panelSize)+measured.Width+Padding.Right.GetAbsolute(panelSize),
                            Padding.Top.GetAbsolute(panelSize)+measured.Height+Padding.Bottom.GetAbsolute(panelSize));
            }
            return new PelredexSize();
        }

        #endregion

        protected override void Init()
        {
            base.Init();
            // Font size and text are always flagged, matching the fields Externalize always
            // writes.
            _controlFlags = ControlFlags.EFlagFontSize | ControlFlags.EFlagText;
        }

        internal override void Draw(IPainter painter)
        {
            PelredexSize panelSize = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
            var r = new Rect(RenderPosition, new Size(_model.MeasuredSize));
            if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
                Painter.FillBackground(Background, r);
            Painter.DrawString(Text, Font, Foreground, Padding.ApplyTo(r,panelSize), TextAlignment, SingleLine);
        }

        internal override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdTextLabel);
            Painter.Add16((int)_controlFlags);
            if ((_controlFlags & ControlFlags.EFlagForegroundColor) == ControlFlags.EFlagForegroundColor)
            {
                Painter.AddBrush(Foreground);
            }

            if ((_controlFlags & ControlFlags.EFlagTextAlignment) == ControlFlags.EFlagTextAlignment)
            {
                Painter.Add8((int)TextAlignment);
            }

            if ((_controlFlags & ControlFlags.EFlagFontFamily) == ControlFlags.EFlagFontFamily)
            {
                Painter.Add8(Font.Family);
            }

            // Font size is always sent, as a whole number resolved against the panel size, and can
            // exceed 8 bits.
            Painter.Add8((int)Font.Size.GetAbsolute(new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight)));
            
            if ((_controlFlags & ControlFlags.EFlagFontStyle) == ControlFlags.EFlagFontStyle)
            {
                Painter.Add8(Font.Style);
            }
            
            // A null Text is sent as an empty string, so the text field is always present.
            if (Text == null)
            {
                Painter.AddString("");
            } else
            {
                Painter.AddString(Text);
            }
        }

        protected override void Init(XElement xElement, Screen screen)
        {
            base.Init(xElement, screen);

            // Init Foreground property.
            var foreground = LoadPropertyColor(xElement, "Foreground");
            if (foreground != null)
            {
                Foreground = new SolidColorBrush(foreground);
            }

            // Init Text property.
            Text = LoadPropertyString(xElement, "Text");

            // Init TextAlignment property.
            TextAlignment? valginment = LoadPropertyEnumNulable<TextAlignment>(xElement, "TextAlignment");
            if (valginment.HasValue)
            {
                TextAlignment = valginment.Value;
            }

            // Init Font property.
            Font = new Font(new FontFamily(LoadPropertyString(xElement, "FontFamily", "Arial")),
                            LoadPropertyBreadth(xElement, "FontSize", (Breadth)(double)12.0),
                            LoadPropertyEnum<FontStyle>(xElement, "FontStyle", FontStyle.Regular));

            bool? singleLine = LoadPropertyBoolNullable(xElement, "SingleLine");
            if (singleLine.HasValue) {
                SingleLine = singleLine.Value;
            }
        }
    }
}
