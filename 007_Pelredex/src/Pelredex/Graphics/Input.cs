/*
 * Implements a text input field that holds either real text or a prompt (watermark), never both as
 * active. Setters record which optional properties have been set as bits in `_controlFlags`.
 * `Externalize` writes that word followed by the matching fields, sent under the text-field
 * section code. `Measure` sizes the control from its text and padding for the `LeafModel`. When an
 * event carries this control's id, `Clicked` is raised with the current text.
 */
using System;
using System.Xml.Linq;
using System.Linq;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Represents a edit field. Environment specific event handler are 
    /// vectored to the developper (calling the screen validate, application logic, then screen display)
    /// </summary>
    public sealed class Input : VisualElement, IControl
    {
        protected override Size MeasureCore(Size availableSize) { throw new System.NotSupportedException(); }
        protected override Size ArrangeCore(Size finalSize) { throw new System.NotSupportedException(); }

        /// <summary>
        /// The bits fill the top 12 of a 16-bit word written by `Add16`. Bits that have no branch
        /// in `Externalize` reach the client only as part of that word, with no payload after it.
        /// </summary>
        [Flags]
        internal enum ControlFlags
        {
            EFlagForegroundColor = 1 << 15,
            EFlagBackgroundColor = 1 << 14, // currently not used
            EFlagTextAlignment = 1 << 13,
            EFlagFontFamily = 1 << 12,
            EFlagFontSize = 1 << 11,
            EFlagFontStyle = 1 << 10,
            EFlagClickable = 1 << 9,
            EFlagAutoSelection = 1 << 8,
            EFlagInputMode = 1 << 7,
            EFlagText = 1 << 6,
            EFlagPrompt = 1 << 5,
            EFlagSingleLine = 1 << 4 // is always 0
        }

        /// <summary>
        /// Reset by `Init()` to contain only `EFlagFontSize`.
        /// </summary>
        private ControlFlags _controlFlags;

        private Brush _foreground = new SolidColorBrush(Colors.Black);

        private TextAlignment _textAlignment;
        private Font _font;

        private bool _autoTextSelection;
        private InputMode _inputMode;
        private string _text;
        private string _prompt;

        internal Input.ControlFlags Flags { get { return _controlFlags; } }

        public Brush Foreground
        {
            get { return _foreground; }
            // A null value restores black and clears the bit, so no brush is sent. Any other brush
            // sets the bit.
            set
            {
                SetRedraw(RedrawStrategy.This);

                if (null != value)
                {
                    _foreground = value; _controlFlags |= ControlFlags.EFlagForegroundColor;
                }
                else
                { _foreground = new SolidColorBrush(Colors.Black); _controlFlags &= ~ControlFlags.EFlagForegroundColor; }

            }
        }   // null means black

        public TextAlignment TextAlignment { get { return _textAlignment; } set { SetRedraw(RedrawStrategy.This); _textAlignment = value; _controlFlags |= ControlFlags.EFlagTextAlignment; } }

        /// <summary>
        /// Only the family and style bits are set here. The size is written by `Externalize`
        /// whether or not its bit is set.
        /// </summary>
        public Font Font { get { return _font; } set { SetRedraw(RedrawStrategy.Full); _font = value; _controlFlags |= ControlFlags.EFlagFontFamily | ControlFlags.EFlagFontStyle; } }

        public bool Clickable { get { return (_controlFlags & ControlFlags.EFlagClickable) == ControlFlags.EFlagClickable; } set { if (value) { _controlFlags |= ControlFlags.EFlagClickable; } else { _controlFlags &= ~ControlFlags.EFlagClickable; } } }

        /// <summary>
        /// This sets only the bit and the field. `Externalize` writes no value for it.
        /// </summary>
        public bool AutoTextSelection { get { return _autoTextSelection; } set { _autoTextSelection = value; _controlFlags |= ControlFlags.EFlagAutoSelection; } }

        public InputMode InputMode { get { return _inputMode; } set { _inputMode = value; _controlFlags |= ControlFlags.EFlagInputMode; } }


        #region Text and Prompt

        /// <summary>
        /// Gets or sets the text. In the case the text is set to resetted, the prompt is reset to ""
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text
        {
            get { return _text; }
            // An empty string replaces the text but leaves flags and prompt untouched. For
            // example, `Prompt = "Name"` followed by `Text = ""` keeps the prompt active and still
            // sends "Name".
            set
            {
                _text = value;
                // Non-empty text takes over: the text bit is raised, the prompt bit is cleared and
                // the prompt is emptied, so the two bits are never both set by these setters.
                if (_text != "")
                {
                    _controlFlags |= ControlFlags.EFlagText;        // on both client and server
                    _controlFlags &= ~ControlFlags.EFlagPrompt;     // then prompt become invalid, inoperant

                    _prompt = "";                                   // prompt is clean, text become the new  prompt      
                }
            }
        }

        /// <summary>
        /// Gets or sets the prompt. The prompt is the watermark of the text eddit box. 
        /// Setting the value of prompt resetts the text.
        /// </summary>
        public string Prompt
        {
            get { return _prompt; }
            // This mirrors the `Text` setter. A non-empty prompt clears the text and the text bit,
            // while an empty prompt only replaces the stored prompt.
            set
            {
                _prompt = value;
                if (_prompt != "")
                {
                    _controlFlags |= ControlFlags.EFlagPrompt;      // on both client and server, it is important here to flag the event in order to 
                    _controlFlags &= ~ControlFlags.EFlagText;       // on both client and server, then text become invalid, inoperant

                    _text = "";                                     // text is clean, prompt become the new text      
                }
            }
        }
        #endregion


        public int ControlId { get { return ElementID; } }

        public Input()
        {
            _model = new Pelredex.GraphicsModel.LeafModel(Measure);
        }

        /// <summary>
        /// Resets every property to its default without going through the setters, so no flag bits
        /// are raised here except `EFlagFontSize`.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            _controlFlags = ControlFlags.EFlagFontSize;
            _textAlignment = Pelredex.Graphics.TextAlignment.Left;
            _font = new Font("Arial", 10);
            _autoTextSelection = false;
            _inputMode = Pelredex.Graphics.InputMode.None;
            _text = "";
            _prompt = "";
        }
        #region From Xml

        /// <summary>
        /// Initializes a new instance of the <see cref="Input"/> class from from XML.
        /// </summary>
        /// <param name="xElement">X element.</param>
        public Input(XElement xElement, Screen screen)
        {
            _model = new Pelredex.GraphicsModel.LeafModel(Measure);
            Init(xElement, screen);
        }

        // Initializer or shared Constructor function body
        protected override void Init(XElement xElement, Screen screen)
        {
            // Initialize the base class
            base.Init(xElement, screen);

            // Read parameters of the control from the xml
            Color c = LoadPropertyColor(xElement, "Foreground", null);
            // An absent `Foreground` keeps black with its bit clear. `TextAlignment` is assigned
            // only when present, so its bit stays clear otherwise.
            if (c != null) { Foreground = new SolidColorBrush(c); }
            Nullable<TextAlignment> p = LoadPropertyEnumNulable<TextAlignment>(xElement, "TextAlignment");
            if (p.HasValue) TextAlignment = p.Value;

            // Assigning through the setter raises the family and style bits whenever the control
            // is loaded from XML.
            Font = new Font(new FontFamily(LoadPropertyString(xElement, "FontFamily", "Arial")),
                LoadPropertyBreadth(xElement, "FontSize", (Breadth)(12.0)),
                LoadPropertyEnum<FontStyle>(xElement, "FontStyle", FontStyle.Regular));
            // `InputMode` defaults to `Text` when loaded from XML, while `Init()` uses `None`. The
            // setter raises the `InputMode` bit in both cases.
            InputMode = LoadPropertyEnum<InputMode>(xElement, "InputMode", Pelredex.Graphics.InputMode.Text);
            Clickable = LoadPropertyBool(xElement, "Clickable", false);
            // The boolean `Prompt` attribute decides whether the `Text` attribute becomes the
            // watermark or the real text. An empty value changes neither flag.
            bool prompt = LoadPropertyBool(xElement, "Prompt", false);
            string text = LoadPropertyString(xElement, "Text", "");
            if (prompt) Prompt = text; else Text = text;
        }
        /// <summary>
        /// Used by `LeafModel` as its measure callback. It measures the current text with the
        /// control's font and adds absolute padding on each side. For example, padding 2 per side
        /// around a 100×16 text gives 104×20. Without a painter it returns a zero size.
        /// </summary>
        private Pelredex.GraphicsModel.PelredexSize Measure(Pelredex.GraphicsModel.PelredexSize size)
        {
            if (Painter != null)
            {
                Pelredex.GraphicsModel.PelredexSize painterSize = new Pelredex.GraphicsModel.PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
                // A zero dimension means unconstrained and is replaced by positive infinity before
                // measuring.
                if (size.Width == 0.0) size = new Pelredex.GraphicsModel.PelredexSize(Double.PositiveInfinity, size.Height);
                if (size.Height == 0.0) size = new Pelredex.GraphicsModel.PelredexSize(size.Width, Double.PositiveInfinity);
                Size size2 = FontMetrics.Measure(Text, _font, new Size(size.Width, size.Height), new Size(painterSize.Width, painterSize.Height));
                Breadth left = Padding.Left;
                return new Pelredex.GraphicsModel.PelredexSize(left.GetAbsolute(painterSize) + size2.Width + Padding.Right.GetAbsolute(painterSize), Padding.Top.GetAbsolute(painterSize) + size2.Height + Padding.Bottom.GetAbsolute(painterSize));
            }
            return default(Pelredex.GraphicsModel.PelredexSize);
        }
        #endregion
        #region Implemented abstract Members

        /// <summary>
        /// The background is filled with the last measured size at `RenderPosition` before the
        /// input is added, so it draws underneath.
        /// </summary>
        internal override void Draw(IPainter painter)
        {
            // draw background (if any)
            if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
            {
                Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
            }
            painter.AddInput(this);
        }
        #endregion


        #region Implemented interface abstract Members

        internal override void Externalize()
        {
            // Fields follow the flag word in a fixed order: brush, alignment, font family, font
            // size, font style, input mode, then text or prompt. The reader must consume them in
            // that order.
            String t = this.Text;
            Painter.NewSection(this, SectionCodes.KCmdTextField);  // Pretend it's a text field
            Painter.Add16((int)_controlFlags);
            if ((_controlFlags & ControlFlags.EFlagForegroundColor) == ControlFlags.EFlagForegroundColor) { Painter.AddBrush(Foreground); }
            if ((_controlFlags & ControlFlags.EFlagTextAlignment) == ControlFlags.EFlagTextAlignment) { Painter.Add8((int)TextAlignment); }
            if ((_controlFlags & ControlFlags.EFlagFontFamily) == ControlFlags.EFlagFontFamily) { Painter.Add8(Font.Family); }
            // The absolute font size is always written as an int, even when no font bit is set.
            Painter.Add8((int)Font.Size.GetAbsolute(new Pelredex.GraphicsModel.PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight)));
            if ((_controlFlags & ControlFlags.EFlagFontStyle) == ControlFlags.EFlagFontStyle) { Painter.Add8(Font.Style); }
            if ((_controlFlags & ControlFlags.EFlagInputMode) == ControlFlags.EFlagInputMode) { Painter.Add8((int)InputMode); }
            // Text wins over the prompt when both bits are set. When neither is set, no string is
            // written.
            if ((_controlFlags & ControlFlags.EFlagText) == ControlFlags.EFlagText) { Painter.AddString(t); }
            else if ((_controlFlags & ControlFlags.EFlagPrompt) == ControlFlags.EFlagPrompt) { Painter.AddString(_prompt); }
        }
        #endregion

        #region Implementation

        protected override void OnPelredexEventOverride(int elemId)
        {
            // Events for other element ids are ignored.
            if (elemId != ControlId) { return; }
            String t = Text;

            // The text is passed as it stands when the event arrives.
            Clicked.Raise(this, new EventArgs<string>(t));
        }

        public event TypedEventHandler<Input, EventArgs<string>> Clicked;
		#endregion

        /// <summary>
        /// This element matches only its own id and has no children to search, so any other id
        /// yields null.
        /// </summary>
        internal sealed override VisualElement FromID(int elemId)
        {
            return (elemId == ControlId) ? this : null;
        }

        /// <summary>
        /// Any element other than this one maps to -1.
        /// </summary>
        internal sealed override int ToID(VisualElement elem)
        {
            return ((object)elem == this) ? ControlId : -1;
        }
    }
}
