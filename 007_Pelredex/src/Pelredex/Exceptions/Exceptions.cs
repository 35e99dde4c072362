using System;

namespace Pelredex.Exceptions
{
    /// <summary>
    /// Derives from Exception, not PelredexException, so handlers that catch PelredexException do
    /// not catch it.
    /// </summary>
    internal class TerminationException : Exception
    {
        public TerminationException()
        {
        }
    }

    internal class UnsupportedPelredexException : PelredexException
    {
        #region Construction
        /// <summary>
        /// The constructors are internal, so only this assembly can create it.
        /// </summary>
        internal UnsupportedPelredexException()
            : base() { }

        internal UnsupportedPelredexException(string msg)
            : base(msg) { } 
        #endregion
    }
}
