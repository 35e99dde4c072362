namespace ObdeNix.PelredexFunctions
{
    using ObdeNix.Data;

    /// <summary>
    /// Pelredex function.
    /// </summary>
    public class PelredexFunction : PelredexCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdeNix.PelredexFunctions.PelredexFunction"/> class.
        /// </summary>
        public PelredexFunction()
            : base(PelredexCode.KCmdFuncCall)
        {
                    
        }

        /// <summary>
        /// Gets or sets the function code.
        /// </summary>
        /// <value>The function code.</value>
        public PelredexFunctionCode FunctionCode { get; set; }


        /// <summary>
        /// Gets or sets the identifier of called function.
        /// </summary>
        /// <value>The identifier.</value>
        public ushort CallId { get; set; }
    }
}
