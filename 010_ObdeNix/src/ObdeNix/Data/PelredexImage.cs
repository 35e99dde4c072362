/*
 * Assembles an image from fragments, each a bitmap with its own origin and size, into a WPF Canvas
 * of the image's full size.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.TextFormatting;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using Pelredex.GraphicsModel;

namespace ObdeNix.Data
{
  class PelredexImage
  {
    private List<PelredexImageFragment> _fragments = new List<PelredexImageFragment>();

    public PelredexSize Size { get; set; }
    public UInt32 ImageId { get; set; }

    public void AddFragment(PelredexImageFragment fragment)
    {
      _fragments.Add(fragment);
    }

    public void AddFragments(List<PelredexImageFragment> fragments)
    {
      foreach (var f in fragments)
      {
        _fragments.Add(f);
      }
    }

    /// <summary>
    /// Builds a fresh Canvas on each call; fragments are added in stored order, so a later fragment
    /// draws over an earlier one where they overlap.
    /// </summary>
    public Canvas GetImage()
    {
      Canvas result = new Canvas();
      result.Width = Size.Width;
      result.Height = Size.Height;
      foreach (var f in _fragments)
      {
        Image img = new Image();
        img.Source = f.Image;
        img.Width = f.Size.Width;
        img.Height = f.Size.Height;
        Canvas.SetLeft(img, f.Origin.X);
        Canvas.SetTop(img, f.Origin.Y);
        result.Children.Add(img);
      }
      return result;
    }
  }
}
