using System;

namespace ObdeNix {
    /// <summary>
    /// This holds a string value for one calback called FireEvent
    /// </summary>
    public class StringEventArgs : EventArgs {
        /// <summary>
        /// Gets or sets the string data within this class.
        /// </summary>
        public string Value {
            // Not set by any constructor, so it is null until assigned.
            get;
            set;
        }
    }
}
