/*
 * Event data carrying one key number as a byte; the parameterless constructor leaves it zero.
 */
using System;

namespace ObdeNix.Data
{
  class VirtualKeyEventArgs : EventArgs
  {
    public VirtualKeyEventArgs() {}
    public VirtualKeyEventArgs(byte keyNum) { Key = keyNum; }

    public byte Key { get; set; }
  }
}
