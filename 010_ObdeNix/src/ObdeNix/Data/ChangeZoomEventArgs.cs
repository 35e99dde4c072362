using System;

namespace ObdeNix.Data {
    /// <summary>
    /// BufferBaseX and BufferBaseY are bytes, limited to 0 to 255, while PositionX and PositionY
    /// are ushorts reaching 65535. NewZoom and ZoomFactor are separate values and neither is
    /// derived from the other.
    /// </summary>
    public class ChangeZoomEventArgs : EventArgs {
        #region Public Properties

        /// <summary>
        /// The new zoom to apply
        /// </summary>
        public byte NewZoom {
            get;
            set;
        }

        /// <summary>
        /// The new X co-ordinate of the actual top-left hand corner of the viewport.
        /// The top-left hand corner of the viewport is the top-left hand pixel displayed on the user's screen, 
        /// that also has an actual picture underneath.
        /// </summary>
        public byte BufferBaseX {
            get;
            set;
        }

        /// <summary>
        /// The new Y co-ordinate of the actual top-left hand corner of the viewport.
        /// The top-left hand corner of the viewport is the top-left hand pixel displayed on the user's screen, 
        /// that also has an actual picture underneath.
        /// </summary>
        public byte BufferBaseY {
            get;
            set;
        }

        /// <summary>
        /// The zoom factor to apply.
        /// </summary>
        public byte ZoomFactor {
            get;
            set;
        }

        /// <summary>
        /// The picture ID.
        /// </summary>
        public uint PicId {
            get;
            set;
        }

        /// <summary>
        /// The x coordinate of the pixel underneath the point touched before the zoom happened.
        /// </summary>
        public ushort PositionX {
            // Position is measured before the zoom, so it identifies the pixel to keep under the
            // touch point.
            get;
            set;
        }

        /// <summary>
        /// The y coordinate of the pixel underneath the point touched before the zoom happened.
        /// </summary>
        public ushort PositionY {
            get;
            set;
        }

        #endregion
    }
}
