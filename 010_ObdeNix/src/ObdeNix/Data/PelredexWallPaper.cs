/*
 * Mutable wallpaper settings: type, color, wrap mode and an image frame, each set on its own with
 * nothing here checking them against WallPaperType.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using Pelredex.GraphicsModel;

namespace ObdeNix.Data
{
  public class PelredexWallPaper
  {
    public PelredexWallPaperType WallPaperType { get; set; }
    public PelredexColor Color { get; set; }
    public PelredexWrapMode WrapMode { get; set; }
    public BitmapFrame Image { get; set; }
  }
}
