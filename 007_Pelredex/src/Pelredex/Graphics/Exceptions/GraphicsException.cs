/*
 * Defines a message-only graphics exception and two subclasses that add nothing, so handlers can
 * catch the base type for all three or a subclass for one case.
 */
using System;

namespace Pelredex.Graphics.Exceptions
{
    public class GraphicsException : Exception
    {
        public GraphicsException(string message) : base(message) { }
    }

    public class MultipleParentsNotAllowedException : GraphicsException
    {
        public MultipleParentsNotAllowedException(string message) : base(message) { }
    }

    public class ParentNotSpecifiedException : GraphicsException
    {
        public ParentNotSpecifiedException(string message) : base(message) { }
    }
}
