/*
 * Text with an origin point and a size; the position properties are internal, so code outside this
 * assembly can reach only Text.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.TextFormatting;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using Pelredex.GraphicsModel;

namespace ObdeNix.Data
{
  public class PelredexTextFragment
  {
    internal PelredexPoint Origin { get; set; }
    internal PelredexSize Size { get; set; }
    public String Text { get; set; }
  }
}
