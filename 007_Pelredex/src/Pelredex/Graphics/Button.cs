/*
 * A text button whose look is loaded from XML attributes, measured from its text and font, and
 * serialized into a painter section whose layout depends on a flag word. Each appearance setter
 * records in _controlFlags which optional values Externalize must write, so whatever reads the
 * section must apply the same bit checks in the same order. The parameterless Init sets the
 * defaults; it runs from the VisualElement constructor, before the XML constructor body loads
 * attributes over them. A press arrives as an element id through the event chain and raises
 * Pressed with the button's text.
 */
using System;
using System.Xml.Linq;

namespace Pelredex.Graphics
{
  public sealed partial class Button : VisualElement, IControl
  {
    protected override Size MeasureCore(Size availableSize) { throw new System.NotSupportedException(); }
    protected override Size ArrangeCore(Size finalSize) { throw new System.NotSupportedException(); }

    [Flags]
    internal enum ControlFlags : int
    {
      EFlagForegroundColor = 0x8000,
      EFlagTextAlignment = 0x2000,
      EFlagFontFamily = 0x1000,
      EFlagFontSize = 0x800,
      EFlagFontStyle = 0x400,
      EFlagText = 0x200,
      EFlagSingleLine = 0x100, // wrap-around CR/LF or start from a new line
      EFlagNone = 0x0,
    }

    internal ControlFlags Flags
    {
      get { return _controlFlags; }
    }

    ControlFlags _controlFlags;

    private Brush _foreground = new SolidColorBrush(Colors.Black);
    private string _text;

    public Button(XElement xElement, Screen screen)
    {
      _model = new Pelredex.GraphicsModel.LeafModel(Measure);
      Init(xElement, screen);
    }

    protected override void Init(XElement xElement, Screen screen)
    {
      base.Init(xElement, screen);

      // Foreground is replaced only when the attribute yields a colour. Otherwise the default
      // black brush stays, and its flag bit stays clear.
      Color fgColor = LoadPropertyColor(xElement, "Foreground", null);

      if (fgColor != null)
      {
        Foreground = new SolidColorBrush(fgColor); ;
      }
      
      // A missing Text attribute gives an empty string, not null.
      Text = LoadPropertyString(xElement, "Text", "");

      var align = LoadPropertyEnumNulable<TextAlignment>(xElement, "TextAlignment", null);
      if (align.HasValue)
        this.TextAlignment = align.Value;

      // The font is always rebuilt, falling back to Arial, size 12 and Regular. Its setter sets
      // both the family and style bits, so an XML-loaded button always writes both.
      this.Font = new Font(new FontFamily(LoadPropertyString(xElement, "FontFamily", "Arial")),
        LoadPropertyBreadth(xElement, "FontSize", 12),
        LoadPropertyEnum(xElement, "FontStyle", FontStyle.Regular));

      // SingleLine is touched only when the attribute parses as a bool; otherwise the flag from
      // Init stays.
      var single = LoadPropertyBoolNullable(xElement, "SingleLine", null);
      if (single.HasValue)
        this.SingleLine = single.Value;
    }

    public Brush Foreground
    {
      get { return _foreground; }
      set
      {
        SetRedraw(RedrawStrategy.This);
        // Null resets the brush to black and clears the colour bit, so Externalize then omits the
        // brush.
        if (value != null)
        {
          _foreground = value;
          _controlFlags |= ControlFlags.EFlagForegroundColor;
        }
        else
        {
          _foreground = new SolidColorBrush(Colors.Black);
          _controlFlags &= ~ControlFlags.EFlagForegroundColor;
        }
      }
    }

    TextAlignment _textAlignment;

    public TextAlignment TextAlignment
    {
      get { return _textAlignment; }
      set
      {
        SetRedraw(RedrawStrategy.This);
        _textAlignment = value;
        // The bit is set on every assignment, even when the value does not change.
        _controlFlags |= ControlFlags.EFlagTextAlignment;
      }
    }

    Font _font;

    public Font Font
    {
      get { return _font; }
      set
      {
        SetRedraw(RedrawStrategy.Full);
        _font = value;
        _controlFlags |= ControlFlags.EFlagFontFamily;
        _controlFlags |= ControlFlags.EFlagFontStyle;
      }
    }

    /// <summary>
    /// Readable
    /// </summary>
    public string Text
    {
      get { return _text; }
      set
      {
        _text = value;
        SetRedraw(RedrawStrategy.Full);
      }
    }

    public bool SingleLine
    {
      // SingleLine has no field of its own; it lives only as a bit in the flag word.
      get { return (_controlFlags & ControlFlags.EFlagSingleLine) == ControlFlags.EFlagSingleLine; }
      set
      {
        if (value == true)
        {
          _controlFlags |= ControlFlags.EFlagSingleLine;
        }
        else
        {
          _controlFlags &= ~ControlFlags.EFlagSingleLine;
        }
        SetRedraw(RedrawStrategy.This);
      }
    }

    public event EventHandler<EventArgs> Pressed;

    #region IUIControl

    [Obsolete("This property does not do anything")]
    public bool Enabled { get; set; }

    /// <summary>
    /// ControlId is the element id, so ToID, the press check and GetElement all use the same
    /// number.
    /// </summary>
    public int ControlId
    {
      get
      {
        return ElementID;
      }
    }

    #endregion

    public Button()
    {
      _model = new Pelredex.GraphicsModel.LeafModel(Measure);
    }

    protected override void Init()
    {
      base.Init();
      // Defaults are alignment Center, Arial at size 10 and empty text. Only the alignment and
      // size bits are set, so a parameterless button writes no brush, family or style.
      this._controlFlags = ControlFlags.EFlagTextAlignment | ControlFlags.EFlagFontSize;
      this._textAlignment = Pelredex.Graphics.TextAlignment.Center;
      _font = new Font("Arial", 10);
      Text = "";
    }

    /// <summary>
    /// Fills the background when the standard background flag is set, then hands the button itself
    /// to the painter.
    /// </summary>
    internal override void Draw(IPainter painter)
    {

      if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
      {
        Painter.FillBackground(this.Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
      }

      painter.AddButton(this);
    }

    /// <summary>
    /// A zero width or height is treated as unbounded (int.MaxValue). The text is measured against
    /// the painter's physical size as reference, then the resolved padding is added on each side.
    /// Example: text measured at 40x12, with padding resolving to 2 left, 3 right, 1 top and 1
    /// bottom, gives 45x14. Without a painter, the default size is returned.
    /// </summary>
    private GraphicsModel.PelredexSize Measure(Pelredex.GraphicsModel.PelredexSize size)
    {
      if (Painter != null)
      {
        var refSize = new Pelredex.GraphicsModel.PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);

        if (size.Width == 0)
          size = new Pelredex.GraphicsModel.PelredexSize(int.MaxValue, size.Height);

        if (size.Height == 0)
          size = new Pelredex.GraphicsModel.PelredexSize(size.Width, int.MaxValue);

        var res = FontMetrics.Measure(this.Text, this._font, new Size(size.Width, size.Height), this.SingleLine, new Size(refSize.Width, refSize.Height));

        var padding = this.Padding.Left;

        return new Pelredex.GraphicsModel.PelredexSize(padding.GetAbsolute(refSize) + res.Width +
          Padding.Right.GetAbsolute(refSize), Padding.Top.GetAbsolute(refSize) + res.Height + Padding.Bottom.GetAbsolute(refSize));
      }
      else
        return default(Pelredex.GraphicsModel.PelredexSize);
    }

    internal override void Externalize()
    {
      Painter.NewSection(this, SectionCodes.KCmdButton);
      // Order: flags, brush, alignment byte, family byte, size byte, style byte, text. The brush,
      // alignment, family and style are written only when their bits are set.
      Painter.Add16((int)_controlFlags);

      if ((_controlFlags & ControlFlags.EFlagForegroundColor) == ControlFlags.EFlagForegroundColor)
        Painter.AddBrush(Foreground);

      if ((_controlFlags & ControlFlags.EFlagTextAlignment) == ControlFlags.EFlagTextAlignment)
        Painter.Add8((byte)TextAlignment);

      if ((_controlFlags & ControlFlags.EFlagFontFamily) == ControlFlags.EFlagFontFamily)
        Painter.Add8(Font.Family);
      // The size byte is written in every case, converted against the painter's physical size and
      // truncated to int.
      Painter.Add8((int)Font.Size.GetAbsolute(new GraphicsModel.PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight)));

      if ((_controlFlags & ControlFlags.EFlagFontStyle) == ControlFlags.EFlagFontStyle)
        Painter.Add8(Font.Style);

      Painter.AddString(Text);
    }

    /// <summary>
    /// Maps only this button to its id; any other element gives -1.
    /// </summary>
    internal sealed override int ToID(VisualElement elem)
    {
      if (elem == this)
        return ControlId;
      return -1;

    }
    /// <summary>
    /// Raises Pressed only for this button's own id, passing the text as the event argument.
    /// </summary>
    protected override void OnPelredexEventOverride(int elemId)
    {
      if (elemId == ControlId)
      {
        Pressed.Raise(this, new EventArgs<string>(Text)); // pressed
      }
    }

  }

}
