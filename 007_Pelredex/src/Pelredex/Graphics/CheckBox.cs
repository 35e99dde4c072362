/*
 * Implements a check box whose checked state, clickability, single-line mode and the set of
 * properties to send all live in one bit set, `_controlFlags`. Property setters change a value,
 * set or clear its bit and ask for a redraw. `Measure` sizes the control from its text plus
 * padding for the layout model. `Draw` registers the control with the painter. `Externalize`
 * writes the flag word first, then only the fields whose bits are set, in a fixed order. A click
 * event carrying this element's id raises `Clicked`.
 */
using System;
using System.Xml.Linq;

namespace Pelredex.Graphics
{
	/// <summary>
	/// Represents a CheckBox with a fixed appearance (static text with fixed font). When clicked, the user event handler vector
	/// to the developer.
	/// </summary>
	public sealed class CheckBox : VisualElement, IControl
	{
		protected override Size MeasureCore(Size availableSize) { throw new System.NotSupportedException(); }
		protected override Size ArrangeCore(Size finalSize) { throw new System.NotSupportedException(); }

		/// <summary>
		/// Every bit sits in the upper 9 of 16 bits, so the whole set fits the word `Externalize`
		/// writes with `Add16`. Most bits only say that a field follows in the stream.
		/// `EFlagClickable`, `EFlagCheckBoxValue` and `EFlagSingleLine` carry their boolean value
		/// in the word itself.
		/// </summary>
		[Flags]
		internal enum ControlFlags
		{
			EFlagForegroundColor = 1 << 15,
			EFlagFontFamily = 1 << 13,
			EFlagFontSize = 1 << 12,
			EFlagFontStyle = 1 << 11,
			EFlagText = 1 << 10,
			EFlagClickable = 1 << 9,
			EFlagCheckBoxValue = 1 << 8,
			EFlagSingleLine = 1 << 7,
		}

		/// <summary>
		/// `Init()` replaces this starting value with 0.
		/// </summary>
		private ControlFlags _controlFlags = ControlFlags.EFlagFontSize;   // default is ACtiveFont size
		private Brush _foreground = new SolidColorBrush(Colors.Black);
		private Font _font;
		private string _Text;

		internal CheckBox.ControlFlags Flags { get {
			return _controlFlags;
		} }

		public Brush Foreground {
			get { return _foreground; }
			// A null value restores black and clears the bit, so `Externalize` writes no brush. A
			// non-null value sets the bit so the brush is written.
			set {
				SetRedraw(RedrawStrategy.This);
				if (null != value) {
					_foreground = value; _controlFlags |= ControlFlags.EFlagForegroundColor;
				} else { _foreground = new SolidColorBrush(Colors.Black); _controlFlags &= ~ControlFlags.EFlagForegroundColor; }
			}
		}   // null means black

		/// <summary>
		/// All three font bits are set together, so `Externalize` reads family, size and style from
		/// this `Font`. A full redraw is requested because the font changes the measured size.
		/// </summary>
		public Font Font { get { return _font; } set { SetRedraw(RedrawStrategy.Full); _font = value; _controlFlags |= ControlFlags.EFlagFontFamily | ControlFlags.EFlagFontSize | ControlFlags.EFlagFontStyle; } }
		public string Text { get { return _Text; } set { SetRedraw(RedrawStrategy.Full); _Text = value; _controlFlags |= ControlFlags.EFlagText; } }
		/// <summary>
		/// No redraw is requested: only the bit sent in the flag word changes.
		/// </summary>
		public bool Clickable { get { return (_controlFlags & ControlFlags.EFlagClickable) == ControlFlags.EFlagClickable; } set { if (value) { _controlFlags |= ControlFlags.EFlagClickable; } else { _controlFlags &= ~ControlFlags.EFlagClickable; } } }
		public bool SingleLine {
			get { return (_controlFlags & ControlFlags.EFlagSingleLine) == ControlFlags.EFlagSingleLine; }
			set {
				if (value) { _controlFlags |= ControlFlags.EFlagSingleLine; } else { _controlFlags &= ~ControlFlags.EFlagSingleLine; }
				SetRedraw(RedrawStrategy.This);
			}
		}

		public int ControlId { get { return ElementID; } }
        /// <summary>
        /// Passed to `LeafModel` as its measure callback. It returns the text size plus absolute
        /// padding. For example, padding 4 on each side and text measuring 50×20 gives 58×28.
        /// Without a painter it returns a zero size, because padding and font sizes are resolved
        /// against the painter's physical size.
        /// </summary>
        private Pelredex.GraphicsModel.PelredexSize Measure(Pelredex.GraphicsModel.PelredexSize size)
        {
            if (Painter != null)
            {
                Pelredex.GraphicsModel.PelredexSize painterSize = new Pelredex.GraphicsModel.PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
                // A zero width or height is treated as unconstrained and replaced by 2147483647.0
                // before text measurement.
                if (size.Width == 0.0) size = new Pelredex.GraphicsModel.PelredexSize(2147483647.0, size.Height);
                if (size.Height == 0.0) size = new Pelredex.GraphicsModel.PelredexSize(size.Width, 2147483647.0);
                Size size2 = FontMetrics.Measure(Text, _font, new Size(size.Width, size.Height), SingleLine, new Size(painterSize.Width, painterSize.Height));
                Breadth left = Padding.Left;
                return new Pelredex.GraphicsModel.PelredexSize(left.GetAbsolute(painterSize) + size2.Width + Padding.Right.GetAbsolute(painterSize), Padding.Top.GetAbsolute(painterSize) + size2.Height + Padding.Bottom.GetAbsolute(painterSize));
            }
            return default(Pelredex.GraphicsModel.PelredexSize);
        }
        #region Implemented abstract Members

        /// <summary>
        /// The background rectangle starts at `RenderPosition` and uses the size the model last
        /// measured. It is filled before the check box is added, so it lies underneath.
        /// </summary>
        internal override void Draw(IPainter painter)
        {
            // draw background (if any)
            if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
            {
                Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
            }

            painter.AddCheckBox(this);
        }

        protected override void Init()
        {
            base.Init();
            Text = "";
            // This runs after `Text` is set, so it also clears the `EFlagText` bit that the `Text`
            // setter just raised.
            _controlFlags = 0;
        }
        #endregion

        #region Implemented interface abstract Members

		/// <summary>
		/// The reader must take fields in this exact order: flags, brush, font family, font size,
		/// font style, text. For example, flags 5120 (`EFlagFontSize`|`EFlagText`) write the word
		/// 5120, then one size value, then the string.
		/// </summary>
		internal override void Externalize()
		{
			Painter.NewSection(this, SectionCodes.KCmdCheckBox);
            Painter.Add16((int)_controlFlags);
            if ((_controlFlags & ControlFlags.EFlagForegroundColor) == ControlFlags.EFlagForegroundColor) { Painter.AddBrush(Foreground); }
            if ((_controlFlags & ControlFlags.EFlagFontFamily) == ControlFlags.EFlagFontFamily) { Painter.Add8(Font.Family); }
            // The font size is resolved to absolute units against the painter's physical size and
            // cast to int, so 12.7 is sent as 12.
            if ((_controlFlags & ControlFlags.EFlagFontSize) == ControlFlags.EFlagFontSize) { Painter.Add8((int)Font.Size.GetAbsolute(new Pelredex.GraphicsModel.PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight))); }
            if ((_controlFlags & ControlFlags.EFlagFontStyle) == ControlFlags.EFlagFontStyle) { Painter.Add8(Font.Style); }
            if ((_controlFlags & ControlFlags.EFlagText) == ControlFlags.EFlagText) { Painter.AddString(Text); }
		}
        #endregion

		#region Implementation

		public event TypedEventHandler<CheckBox, EventArgs> Clicked;

        /// <summary>
        /// Only an event for this element's own id raises `Clicked`. Ids of other elements are
        /// ignored.
        /// </summary>
        protected sealed override void OnPelredexEventOverride(int elemId)
        {
			if (elemId == ElementID) {
				Clicked.Raise(this, EventArgs.Empty);
			}
        }

        protected override void OnScreenResizeEventOverride()
        {
        }
		#endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        public CheckBox()
        {
            // The model calls back into `Measure`, so measurement uses this control's current
            // text, font and padding.
            _model = new Pelredex.GraphicsModel.LeafModel(Measure); 
        }


        #region From Xml

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        /// <param name="xElement">X element.</param>
        public CheckBox(XElement xElement, Screen screen)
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
            // When the attribute is absent, the default black brush is kept and the foreground bit
            // stays clear.
            if (c != null) { Foreground = new SolidColorBrush(c); }
            Text = LoadPropertyString(xElement, "Text", "");

            // The font is always assigned through the setter, so all three font bits are set after
            // loading from XML. Missing attributes fall back to Arial, 12, Regular.
            Font = new Font(new FontFamily(LoadPropertyString(xElement, "FontFamily", "Arial")),
                LoadPropertyBreadth(xElement, "FontSize", (Breadth)(12.0)),
                LoadPropertyEnum<FontStyle>(xElement, "FontStyle", FontStyle.Regular));

            Clickable = LoadPropertyBool(xElement, "Clickable", false);
            Nullable<bool> singleLine = LoadPropertyBoolNullable(xElement, "SingleLine");
            // `SingleLine` is changed only when the attribute is present; otherwise its current
            // bit is kept.
            if (singleLine.HasValue)  SingleLine = singleLine.Value;
			Value = LoadPropertyBool(xElement, "Checked", false);
		}

		/// <summary>
		/// The checked state is stored as a flag bit rather than a separate field, so it travels
		/// inside the flag word. A full redraw is requested on every set.
		/// </summary>
		public bool Value
		{
			get { return (_controlFlags & ControlFlags.EFlagCheckBoxValue) == ControlFlags.EFlagCheckBoxValue; }
			set { SetRedraw(RedrawStrategy.Full); if (value) _controlFlags |= ControlFlags.EFlagCheckBoxValue; else _controlFlags &= ~ControlFlags.EFlagCheckBoxValue; }
		}

		#endregion
	}
}
