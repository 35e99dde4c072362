/*
 * Base for all visual elements. It parses XML attributes into typed values, builds the matching
 * element subclass from an XML node, and applies the layout and appearance properties every
 * element shares. It also derives position, painter, UI model and redraw state from the parent
 * chain. Load picks the subclass by element name; the shown subclass constructors then call Init,
 * which reads the shared attributes before the subclass reads its own. Most Load helpers return
 * the given default when an attribute is missing or does not parse.
 */
using System;
using System.Linq;
using System.Monad;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Pelredex.Graphics.Exceptions;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
  public abstract class VisualElement : UIElement
  {
    protected abstract Size MeasureCore(Size availableSize);
    protected abstract Size ArrangeCore(Size finalSize);

    #region public properties

    public string Name { get; private set; }

    /// <summary>
    /// Leaf elements have no children, so this lookup finds nothing; containers override it.
    /// </summary>
    public virtual VisualElement GetChildByName(string name)
    {
      return null;
    }

    #endregion public properties

    #region Factory

    /// <summary>
    /// An attribute that is present but empty returns the empty string, not the default.
    /// </summary>
    protected static string LoadPropertyString(XElement xElement, string propertyName, string defaultValue = null)
    {
      XAttribute attr = xElement.Attribute(propertyName);

      if (attr == null)
        return defaultValue;

      return attr.Value;
    }

    /// <summary>
    /// Accepts one value for all sides, or four values separated by ',' or ';', each parsed by
    /// BreadthFromString in the order passed to the Thickness constructor. Any other count returns
    /// the default. An unparsable part becomes default(Breadth) rather than falling back to the
    /// default thickness.
    /// </summary>
    private static Thickness? LoadPropertyThickness(XElement xElement, string propertyName, Thickness? defaultValue)
    {
      Thickness? value = defaultValue;

      XAttribute attr = xElement.Attribute(propertyName);
      if (attr != null)
      {
        string[] split = attr.Value.Split(',', ';');

        if (split.Length == 1)
        {
          // The same value for all sides
          return new Thickness(BreadthFromString(split[0]));
        }
        else if (split.Length == 4)
        {
          value = new Thickness(BreadthFromString(split[0]), BreadthFromString(split[1]), BreadthFromString(split[2]), BreadthFromString(split[3]));
        }
      }

      return value;
    }

    /// <summary>
    /// Needs exactly two numbers separated by ',', ';' or '✕', such as '100✕40'. Parsing uses the
    /// current culture, unlike BreadthFromString, and any failure returns the default unchanged.
    /// </summary>
    private static Size LoadPropertySize(XElement xElement, string propertyName, Size defaultValue)
    {
      Size value = defaultValue;

      XAttribute attr = xElement.Attribute(propertyName);
      if (attr != null)
      {
        string[] split = attr.Value.Split(new char[] { ',', ';', '✕' });

        bool success = split.Length == 2;
        double height = 0;
        double width = 0;

        success = success && double.TryParse(split[0], out width);
        success = success && double.TryParse(split[1], out height);

        if (success)
        {
          value = new Size(width, height);
        }
      }

      return value;
    }

    /// <summary>
    /// Same two-number rule as LoadPropertySize, but only ',' or ';' separate. Text that does not
    /// give exactly two numbers returns the default.
    /// </summary>
    private static Point? LoadPropertyPoint(XElement xElement, string propertyName, Point? defaultValue)
    {
      Point? value = defaultValue;

      XAttribute attr = xElement.Attribute(propertyName);
      if (attr != null)
      {
        string[] split = attr.Value.Split(',', ';');

        bool success = split.Length == 2;
        double y = 0;
        double x = 0;

        success = success && double.TryParse(split[0], out x);
        success = success && double.TryParse(split[1], out y);

        if (success)
        {
          value = new Point(x, y);
        }
      }

      return value;
    }

    protected static bool LoadPropertyBool(XElement xElement, string propertyName, bool defaultValue)
    {
      XAttribute attr = xElement.Attribute(propertyName);
      bool value;

      if (attr != null && bool.TryParse(attr.Value, out value))
      {
        return value;
      }

      return defaultValue;
    }

    /// <summary>
    /// Returning null by default lets callers tell an absent or unparsable attribute apart from
    /// false, as Button does for SingleLine.
    /// </summary>
    protected static bool? LoadPropertyBoolNullable(XElement xElement, string propertyName, bool? defaultValue = null)
    {
      XAttribute attr = xElement.Attribute(propertyName);
      bool value;

      if (attr != null && bool.TryParse(attr.Value, out value))
      {
        return value;
      }

      return defaultValue;
    }

    protected static double LoadPropertyDouble(XElement xElement, string propertyName, double defaultValue)
    {
      XAttribute attr = xElement.Attribute(propertyName);
      double value;

      if (attr != null && double.TryParse(attr.Value, out value))
      {
        return value;
      }

      return defaultValue;
    }

    /// <summary>
    /// Parses 'number' or 'number*Unit'. The number uses the invariant culture, and the unit must
    /// match a BreadthUnit member name exactly. Example: '12.5' gives 12.5 Absolute. Any failure
    /// gives default(Breadth); with more than one '*', only the number is read and the unit stays
    /// Absolute.
    /// </summary>
    protected static Breadth BreadthFromString(string value)
    {
      double val;
      BreadthUnit unit = BreadthUnit.Absolute;

      string[] split = value.Split('*');
      bool success = double.TryParse(split[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out val);
      if (split.Length == 2)
        success = success && Enum.TryParse(split[1], out unit);

      if (!success)
        return default(Breadth);

      return new Breadth(val, unit);
    }

    /// <summary>
    /// A present attribute never falls back to defaultValue: text that fails to parse gives
    /// default(Breadth) instead.
    /// </summary>
    protected static Breadth LoadPropertyBreadth(XElement xElement, string propertyName, Breadth defaultValue)
    {
      XAttribute attr = xElement.Attribute(propertyName);

      if (attr != null)
        return BreadthFromString(attr.Value);

      return defaultValue;
    }

    protected static double? LoadPropertyDoubleNullable(XElement xElement, string propertyName, double? defaultValue = null)
    {
      XAttribute attr = xElement.Attribute(propertyName);
      double value;

      if (attr != null && double.TryParse(attr.Value, out value))
      {
        return value;
      }

      return defaultValue;
    }

    protected static int LoadPropertyInt(XElement xElement, string propertyName, int defaultValue)
    {
      XAttribute attr = xElement.Attribute(propertyName);
      int value;

      if (attr != null && int.TryParse(attr.Value, out value))
      {
        return value;
      }
      return defaultValue;
    }

    protected static Brush LoadPropertyBrush(Screen screen, XElement element, string propertyName, Brush defaultBrush = null)
    {
      XAttribute attr = element.Attribute(propertyName);

      if (attr != null)
      {
        string value = attr.Value;

        // The pattern is anchored at the start, so only text beginning with '#' followed by four to
        // six hex digits takes the colour path. Colour parsing then decides, and the default is used
        // if that returns null.
        if (Regex.IsMatch(value, @"^#[0-9a-fA-F]{4,6}"))
        {
          //A color expression
          Color color = LoadPropertyColor(element, propertyName, null);
          if (color != null)
            return new SolidColorBrush(color);
          else
            return defaultBrush;
        }

        // Otherwise the text must be 'SolidColorBrush(colour)' or 'ImageBrush(name[,wrap])'. The
        // image is fetched by name from the screen, and the wrap mode stays None when no second
        // part is given. GradientBrush, and text matching no form, fall through to the default
        // brush, since a failed match leaves the first group empty.
        Regex brushPattern = new Regex(@"(SolidColorBrush|ImageBrush|GradientBrush)\((.*)\)");
        var match = brushPattern.Match(value);

        switch (match.Groups[1].Value)
        {
          case "SolidColorBrush":
            return new SolidColorBrush(StringToColor(match.Groups[2].Value));
          case "ImageBrush":
            var brushValues = match.Groups[2].Value.Split(',');
            string name = brushValues[0];
            WrapMode wrapMode = WrapMode.None;
            if (brushValues.Length > 1)
              Enum.TryParse(brushValues[1], true, out wrapMode);
            return new ImageBrush(screen.GetImage(name), wrapMode);
          default:
            break;
        }
      }

      return defaultBrush;
    }

    protected static Color LoadPropertyColor(XElement element, string propertyName, Color defaultColor = null)
    {
      XAttribute attr = element.Attribute(propertyName);

      // Returns the default also when the text is in none of the forms StringToColor accepts.
      if (attr != null)     
        return StringToColor(attr.Value) ?? defaultColor;

      return defaultColor;
    }

    /// <summary>
    /// Accepts '#' with eight hex digits (four byte pairs, in order) or six hex digits (0xff passed
    /// as the first component). It also accepts three or four comma-separated decimal bytes, again
    /// with 0xff first when there are three. Example: '#336699' gives (0xff, 0x33, 0x66, 0x99). A
    /// '#' string of any other length reaches the comma check and, with no commas, returns null.
    /// </summary>
    private static Color StringToColor(string s)
    {      
      Color color = null;
      if (s[0] == '#')
      {
        if (s.Length == 9)
        {
          color = new Color(
            byte.Parse(s.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
            byte.Parse(s.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
            byte.Parse(s.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
            byte.Parse(s.Substring(7, 2), System.Globalization.NumberStyles.AllowHexSpecifier)
            );
          return color;
        }
        if (s.Length == 7)
        {
          color = new Color(0xff,
            byte.Parse(s.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
            byte.Parse(s.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
            byte.Parse(s.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier)
            );
          return color;
        }
      }

      var split = s.Split(',');
      if (split.Length == 3)
      {
        color = new Color(0xff, byte.Parse(split[0]), byte.Parse(split[1]), byte.Parse(split[2]));
        return color;
      }
      if (split.Length == 4)
      {
        color = new Color(byte.Parse(split[0]), byte.Parse(split[1]), byte.Parse(split[2]),
                            byte.Parse(split[3]));
        return color;
      }
      return color;
    }

    /// <summary>
    /// Member names match case-insensitively; a missing or unknown value returns the default.
    /// </summary>
    protected static T LoadPropertyEnum<T>(XElement element, string propertyName, T defaultValue) where T : struct
    {
      XAttribute attr = element.Attribute(propertyName);
      T value;
      if (attr != null && Enum.TryParse(attr.Value, true, out value))
      {
        return value;
      }
      return defaultValue;
    }

    protected static T? LoadPropertyEnumNulable<T>(XElement element, string propertyName, T? defaultValue = null) where T : struct
    {
      XAttribute attr = element.Attribute(propertyName);
      T value;
      if (attr != null && Enum.TryParse(attr.Value, true, out value))
      {
        return value;
      }
      return defaultValue;
    }

    /// <summary>
    /// Picks the subclass from the element's local name, compared case-insensitively. A null
    /// element or an unknown name returns null.
    /// </summary>
    public static VisualElement Load(Screen screen, XElement xElement)
    {
      VisualElement control = null;

      if (xElement == null)
        return null;

      switch (xElement.Name.LocalName.ToLowerInvariant())
      {
        case "button":
          control = new Button(xElement, screen);
          break;
        case "checkbox":
          control = new CheckBox(xElement, screen);
          break;
        case "dropbox":
          control = new DropBox(xElement, screen);
          break;
        case "ellipse":
          control = new Ellipse(xElement, screen);
          break;
        case "grid":
          control = new Grid(xElement, screen);
          break;
        case "line":
          control = new Line(xElement, screen);
          break;
        case "listbox":
          control = new ListBox(xElement, screen);
          break;
        case "overlaypanel":
          control = new OverlayPanel(xElement, screen);
          break;
        case "rectangle":
          control = new Rectangle(xElement, screen);
          break;
        case "selectable":
          control = new SelectableArea(xElement, screen);
          break;
        case "stackpanel":
          control = new StackPanel(xElement, screen);
          break;
        case "textfield":
          control = new Input(xElement, screen);
          break;
        case "textlabel":
          control = new TextBlock(xElement, screen);
          break;
        case "screen":
          // For compatibility with old-style screens
          control = Load(screen, xElement.Elements().FirstOrDefault());
          break;
        case "imageblock":
          control = new ImageBlock(xElement, screen);
          break;
        case "imagebutton":
          control = new ImageButton(xElement, screen);
          break;
        case "cell":
          control = new Cell(xElement, screen);
          break;
      }

      return control;
    }

    /// <summary>
    /// Sizing defaults to FillParent in both directions, which sets width or height to 0 and turns
    /// wrapping off. WrapContent also sets 0 but turns wrapping on.
    /// </summary>
    protected virtual void Init(XElement xElement, Screen screen)
    {
      Name = LoadPropertyString(xElement, "Name", null);
      
      SizingType vertical = LoadPropertyEnum(xElement, "VerticalSizeComputing", SizingType.FillParent);
      SizingType horiztonal = LoadPropertyEnum(xElement, "HorizontalSizeComputing", SizingType.FillParent);

      Size size = LoadPropertySize(xElement, "Size", Size.Empty);
      Breadth width = LoadPropertyBreadth(xElement, "Width", (Breadth)0d);
      Breadth height = LoadPropertyBreadth(xElement, "Height", (Breadth)0d);

      switch (horiztonal)
      {
        case SizingType.FixedSize:
          // For FixedSize, a parsable Size attribute wins over Width: Size='100,40' gives width
          // 100 even when Width is also set. The wrap flags are left as they were.
          Width = (size != Size.Empty) ? (Breadth)size.Width : width; //Override with short xml notation
          break;
        case SizingType.FillParent:
          Width = (Breadth)0d;
          WrapContentH = false;
          break;
        case SizingType.WrapContent:
          Width = (Breadth)0d;
          WrapContentH = true;
          break;
      }

      switch (vertical)
      {
        case SizingType.FixedSize:
          Height = (size != Size.Empty) ? (Breadth)size.Height : height; // Override with short xml notation
          break;
        case SizingType.FillParent:
          Height = (Breadth)0d;
          WrapContentV = false;
          break;
        case SizingType.WrapContent:
          Height = (Breadth)0d;
          WrapContentV = true;
          break;
      }

      Point? origin = LoadPropertyPoint(xElement, "Origin", null);
      if (origin.HasValue)
        Origin = origin.Value;

      var halignment = LoadPropertyEnum(xElement, "HorizontalAlignment", HorizontalAlignment.Left);
      // The setters run only for non-default values, so a default value leaves whatever the
      // subclass already set.
      if (halignment != HorizontalAlignment.Left) // Default is Left
        HorizontalAlignment = halignment;

      var valignment = LoadPropertyEnum(xElement, "VerticalAlignment", VerticalAlignment.Top);
      if (valignment != VerticalAlignment.Top) //Default is top
        VerticalAlignment = valignment;

      // The default passed here is never null, so Padding and Margin are always assigned, becoming
      // zero when the attribute is absent.
      var padding = LoadPropertyThickness(xElement, "Padding", new Thickness(0));
      if (padding.HasValue)
        Padding = padding.Value;

      var margin = LoadPropertyThickness(xElement, "Margin", new Thickness(0));
      if (margin.HasValue)
        Margin = margin.Value;

      var background = LoadPropertyBrush(screen, xElement, "Background", null);
      if (background != null)
        Background = background;
    }
    #endregion Factory

    //this relative to *container's coordinate space*
    public override sealed Point RelativePosition
    {
      get { return new Point(_model.Position.X, _model.Position.Y); }
    }

    /// <summary>
    /// Adds this element's relative position to its parent's absolute position. Each level reads
    /// Parent, so the chain needs a parent at every step below the root.
    /// </summary>
    internal sealed override Point AbsolutePosition
    {
      get { return Parent.AbsolutePosition + RelativePosition; }
    }

    /// <summary>
    /// Subclasses can override where they are drawn without changing their layout position; by
    /// default it equals AbsolutePosition.
    /// </summary>
    internal virtual Point RenderPosition
    {
      get { Point result = AbsolutePosition; return result; }
    }


    protected virtual void Init()
    {
      IsFocused = false;
    }

    /// <summary>
    /// Init is virtual and called here, so a subclass override runs before that subclass's
    /// constructor body. This puts Button's defaults in place before its XML constructor loads
    /// attributes.
    /// </summary>
    internal VisualElement()
    {
      Init();
    }
    /// <summary>
    /// The painter and the UI model are taken from the parent rather than stored on each element.
    /// </summary>
    internal sealed override IPainter GetPainterOverride()
    {
      return ((Parent).With(p => p.Painter));
    }
    protected sealed override int GetUIModelOverride()
    {
      return (Parent).With(p => p.GetUIModel);
    }

    public Size DesiredSize { get; private set; }

    public Size ActualSize { get; private set; }

    private Size SuggestedAvailableSize { get; set; }
    private Rect SuggestedFinalRect { get; set; }

    internal sealed override void SetRedraw(RedrawStrategy strategy)
    {
      // The strategy decides which elements get marked; the element only passes itself.
      strategy.ApplyTo(this);
    }

    protected sealed override bool NeedsRedrawOverride()
    {      
      // A detached element always reports that it needs a redraw, and an attached one does
      // whenever its parent does. A mark on an ancestor therefore reaches the elements below it.
      return ((Parent == null) || Parent.NeedsRedraw);
    }

    internal bool IsFocused { get; set; }

    #region IPelredexEvent
    /// <summary>
    /// These internal entry points forward to protected hooks that do nothing unless a subclass
    /// overrides them. AbstractContainer seals them and also forwards to its child.
    /// </summary>
    internal override void OnPelredexEvent(int elemId)
    {
      OnPelredexEventOverride(elemId);
    }

    #endregion

    #region IOnScreenResizeEvent
    internal override void OnScreenResizeEvent()
    {
      OnScreenResizeEventOverride();
    }
    #endregion;
    

    protected virtual void OnPelredexEventOverride(int elemId)
    {
      // Does nothing by default
    }

    protected virtual void OnScreenResizeEventOverride()
    {
      // Does nothing by default
    }

    internal virtual VisualElement FromID(int elemId)
    {
      // Gives null when the matching element is not a VisualElement.
      return GetElement(elemId) as VisualElement;
    }
    internal virtual int ToID(VisualElement elem)
    {
      // -1 means "no id"; only elements that own an id, such as Button, override this.
      return -1;
    }
  }
}
