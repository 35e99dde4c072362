/*
 * Draws a single child with an optional background and a rectangular stroke around it. It also
 * serializes the border's flag word, four side thicknesses and an optional stroke brush into a
 * painter section that nests the child's own section. The flag word starts with only the thickness
 * bit set and gains the colour bit once Stroke is assigned. Externalize writes the brush only when
 * that bit is set.
 */
namespace Pelredex.Graphics
{
  // Represents border around the child container control

  public sealed partial class Border : AbstractContainer
  {
    protected override Size MeasureCore(Size availableSize) { throw new System.NotSupportedException(); }
    protected override Size ArrangeCore(Size finalSize) { throw new System.NotSupportedException(); }

    Brush _stroke = new SolidColorBrush(Colors.Transparent);
    /// <summary>
    /// Written as the first 16-bit value of the section. The colour bit is never cleared again once
    /// Stroke has been set.
    /// </summary>
    int _controlFlags;
    double _strokeThickness; 

    public Border()
    {
      _controlFlags = (int)ControlFlags.EFlagThickness;
    }

    public Brush Stroke
    {
      get { return _stroke; }
      set
      {
        SetRedraw(RedrawStrategy.This);
        _stroke = value;
        _controlFlags |= (int)ControlFlags.EFlagColor;
      }
    }

    public double StrokeThickness
    {
      get { return _strokeThickness; }
      set
      {
        SetRedraw(RedrawStrategy.Full);
        _strokeThickness = value;
      }
    }

    private Thickness Thickness
    {
      // Every side uses the same StrokeThickness, so Externalize writes four equal values, each
      // truncated to int (1.7 becomes 1).
      get { return new Thickness(StrokeThickness); }
    }

    /// <summary>
    /// Background, then the content, then the stroke around the content.
    /// </summary>
    internal override void Draw(IPainter painter)
    {
      if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
      {
        Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
      }

      if (Content != null)
      {
        Content.Draw(painter);
        // The stroke is drawn after the content, so it paints over the child's edge. Without a
        // child, only the background is drawn.
        Painter.DrawRectangle(Stroke, StrokeThickness, DetermineBorderRect(new Rect(Content.RenderPosition, new Size(Content._model.MeasuredSize))));
      }
    }

    internal override void Externalize()
    {
      Painter.NewSection(this, SectionCodes.KCmdBorder);
      Painter.Add16(_controlFlags);

      Painter.Add16((int)Thickness.Left);
      Painter.Add16((int)Thickness.Top);
      Painter.Add16((int)Thickness.Right);
      Painter.Add16((int)Thickness.Bottom);

      if ((_controlFlags & (int)ControlFlags.EFlagColor) != 0)
        Painter.AddBrush(Stroke);

      // The child's section is written one level down, between SectionDown and SectionUp.
      Painter.SectionDown();
      Content.Externalize();

      Painter.SectionUp();
    }

    /// <summary>
    /// Places the stroke's top-left corner halfway between this border's absolute position and the
    /// content's position, and grows the content size by one thickness. Example: border at (10,10)
    /// and content at (14,14) sized 100x40, with thickness 2, give a rect at (12,12) sized 102x42.
    /// </summary>
    private Rect DetermineBorderRect(Rect contentRect)
    {
      // how the border shows on the screen (internal representation):
      // outer' = (outer + inner)/2 // meaning new left-top point is 
      //      moved to the outside from the center between the contents details and the border 

      var x = (this.AbsolutePosition.X + contentRect.X) / 2;
      var y = (this.AbsolutePosition.Y + contentRect.Y) / 2;
      Point to = new Point(x, y);
      Size s = new Size(
            contentRect.Width + StrokeThickness,
            contentRect.Height + StrokeThickness);
      return new Rect(to, s);

    }

    private enum ControlFlags : int
    {
      EFlagThickness = 0x8000,
      EFlagColor = 0x4000
    }

  }
}
