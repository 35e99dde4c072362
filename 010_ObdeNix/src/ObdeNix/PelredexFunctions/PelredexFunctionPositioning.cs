namespace ObdeNix.PelredexFunctions
{
    /// <summary>
    /// Pelredex function positioning.
    /// </summary>
    public class PelredexFunctionPositioning : PelredexFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdeNix.PelredexFunctions.PelredexFunctionPositioning"/> class.
        /// </summary>
        public PelredexFunctionPositioning() : base()
        {
            // This fixed code marks the call as a positioning function. The tracker reads timeout
            // and interval as seconds. An interval of 0 asks for a single reply, and any other
            // value asks for repeated replies.
            FunctionCode = PelredexFunctionCode.Positioning;
        }

        /// <summary>
        /// Gets or sets the subcommand.
        /// </summary>
        /// <value>The subcommand.</value>
        public PelredexPositioningSubcode subcommand { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public PelredexPositioningMode mode { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        public ushort timeout { get; set; }

        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        public ushort interval { get; set; }

    }
}
