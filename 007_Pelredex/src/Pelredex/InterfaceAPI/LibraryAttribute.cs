using System;

namespace Pelredex.InterfaceAPI
{
    /// <summary>
    /// Specifies that this class is a library.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LibraryAttribute : Attribute
    {
        /// <summary>
        /// The name of this library.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="LibraryAttribute" /> with the supplied name.
        /// </summary>
        /// <param name="name">The name of this library.</param>
        public LibraryAttribute(string name)
        {
            // The name is stored as given, with no check for null or empty, and the private setter
            // means it can be set only here.
            Name = name;
        }
    }
}
