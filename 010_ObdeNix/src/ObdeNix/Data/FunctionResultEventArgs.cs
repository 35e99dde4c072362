/*
 * Event data that bundles a Pelredex function, its result and the RawData that came with it.
 */
using System;
using ObdeNix;
using ObdeNix.PelredexFunctions;

namespace ObdeNix.Data
{
  public class FunctionResultEventArgs : EventArgs
  {
    public PelredexFunction Function { get; set; }
    public PelredexFunctionResult FunctionResult { get; set; }
    public RawData Data { get; set; }
  }
}
