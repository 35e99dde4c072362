namespace ObdeNix.PelredexFunctions
{
    /// <summary>
    /// Pelredex function barcode.
    /// </summary>
    public class PelredexFunctionBarcode : PelredexFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdeNix.PelredexFunctions.PelredexFunctionBarcode"/> class.
        /// </summary>
        public PelredexFunctionBarcode() : base()
        {
            // This fixed code marks the call as a barcode function. The base constructor has
            // already set the command to KCmdFuncCall.
            FunctionCode = PelredexFunctionCode.Barcodes;
        }

        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        /// <value>The flags.</value>
        public ushort Flags { get; set; }
    }
}
