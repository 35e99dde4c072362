/*
 * Four bytes holding a color's alpha, red, green and blue channels; the constructor takes them in
 * that order.
 */
using System;

namespace ObdeNix
{
  public struct PelredexColor
  {
    public Byte alpha;
    public Byte red;
    public Byte green;
    public Byte blue;

    public PelredexColor(Byte _alpha, Byte _red, Byte _green, Byte _blue)
    {
      red = _red;
      green = _green;
      blue = _blue;
      alpha = _alpha;
    }
  }
}
