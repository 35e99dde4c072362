/*
 * Carries a new width and height, each as an unsigned 16-bit value, through an event.
 */
using System;

namespace ObdeNix.Data {
    internal class ResizeEventArgs : EventArgs {
        #region Public Properties

        public ushort Width {
            get;
            set;
        }

        public ushort Height {
            get;
            set;
        }

        #endregion
    }
}
