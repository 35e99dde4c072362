/*
 * Parameterless exception type that derives directly from Exception rather than PelredexException.
 */
using System;
namespace Pelredex.Exceptions
{
    internal class ParsingException : Exception
    {
        #region Construction

        public ParsingException()
        {
        }
        #endregion
    }
}
