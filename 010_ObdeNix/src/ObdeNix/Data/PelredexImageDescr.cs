/*
 * Holds image data keyed by id: a small id-and-size reference, and a descriptor that copies a
 * decoded frame's pixels into a new bitmap held in a WPF Image.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;

namespace ObdeNix.Data
{
  struct PelredexImageRef
  {
    public readonly UInt32 ImageId;
    public readonly Pelredex.GraphicsModel.PelredexSize Size;

    public PelredexImageRef(UInt32 imageId, Pelredex.GraphicsModel.PelredexSize size)
    {
      ImageId = imageId;
      Size = size;
    }
  }
  
  public struct PelredexImageDescr
  {
    public readonly UInt32 ImageId;
    public readonly Boolean Cacheable;
    public readonly Image Image;

    public PelredexImageDescr(UInt32 imageId, bool cacheable, BitmapFrame image)
    {
      ImageId = imageId;
      Cacheable = cacheable;
      // Width is in 96-per-inch units, PixelWidth*96/DpiX, so this comes out as 96; e.g. 100
      // pixels at 72 dpi give Width 133.3, and 72*133.3/100 = 96.
      Double dpiX = image.DpiX * image.Width / image.PixelWidth;
      Double dpiY = image.DpiY * image.Height / image.PixelHeight;
      UInt32[] pixels = new UInt32[image.PixelWidth * image.PixelHeight];
      image.CopyPixels(pixels, 4 * image.PixelWidth, 0);
      BitmapSource bmp = BitmapSource.Create(image.PixelWidth, image.PixelHeight, dpiX, dpiY, image.Format, image.Palette,
                          pixels, 4 * image.PixelWidth);
      this.Image = new Image() { Source = bmp };
    }
  }
}
