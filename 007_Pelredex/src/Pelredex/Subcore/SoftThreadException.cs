/*
 * Declares a serializable exception with a parameterless constructor and one that takes a message.
 */
using System;

namespace Pelredex.Subcore
{
    [Serializable]
    public class SoftThreadException : Exception
    {
        public SoftThreadException() { }
        public SoftThreadException(string message)
            : base(message) { }
    }
}
