using System;
using Pelredex.GraphicsModel;

namespace ObdeNix.Data {
    /// <summary>
    /// BufferBaseX, BufferBaseY and ZoomFactor are bytes, so each ranges 0 to 255.
    /// </summary>
    public class BlockEventArgs : EventArgs {
        #region Public Properties

        /// <summary>
        /// This is the rounded X position of the top-left corner of this section on the whole image
        /// </summary>
        public byte BufferBaseX {
            get;
            set;
        }

        /// <summary>
        /// This is the rounded Y position of the top-left corner of this section on the whole image
        /// </summary>
        public byte BufferBaseY {
            get;
            set;
        }

        /// <summary>
        /// This is the zoom of this image
        /// </summary>
        public byte ZoomFactor {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the picture ID for this block
        /// </summary>
        public uint PicId {
            get;
            set;
        }
        
        /// <summary>
        /// BlockOrigin and BlockSize are internal and cannot be set from outside this assembly.
        /// </summary>
        internal PelredexPoint BlockOrigin {
            get;
            set;
        }

        internal PelredexSize BlockSize {
            get;
            set;
        }
        #endregion
    }
}
