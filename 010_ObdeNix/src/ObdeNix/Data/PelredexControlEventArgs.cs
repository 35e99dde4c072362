/*
 * Event data carrying one PelredexNBObject; the parameterless constructor leaves it null for the
 * setter to fill.
 */
using System;
using ObdeNix.PelredexObjects.NativeBasic;

namespace ObdeNix.Data
{
  public class PelredexControlEventArgs : EventArgs
  {
    public PelredexControlEventArgs() { }
    public PelredexControlEventArgs(PelredexNBObject obj) { PelredexObject = obj; }

    public PelredexNBObject PelredexObject { get; set; }
  }
}
