/*
 * A grid cell that holds at most one child. It draws its background and then the child, and
 * serializes itself as a cell section with a zero flag word, followed by the child's section one
 * level down when a child exists.
 */
using System;
using System.Xml.Linq;
using Pelredex.Graphics;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
  // A cell of grid may contain a full-featured control
  public partial class Cell : AbstractContainer
  {
    protected override Size MeasureCore(Size availableSize) { throw new System.NotSupportedException(); }
    protected override Size ArrangeCore(Size finalSize) { throw new System.NotSupportedException(); }

    public Cell()
    {
    }

    protected override void Init()
    {
      base.Init();
    }

    public Cell(XElement xElement, Screen screen)
    {
      // The base parameterless constructor has already created the ContainerModel, so only the
      // attributes and the child are loaded here.
      Init(xElement, screen);
    }

    internal override void Draw(IPainter painter)
    {
      if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
      {
        Painter.FillBackground(this.Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
      }

      if (Content != null)
        Content.Draw(painter);
    }

    internal sealed override void Externalize()
    {
      Painter.NewSection(this, SectionCodes.KCmdCell);
      // The flag word is always zero, since a cell writes no optional fields.
      Painter.Add16(0);
      if (Content.IsNotNull())
      {
        Painter.SectionDown();
        Content.Externalize();
        Painter.SectionUp();
      }
    }

  }

}
