namespace Pelredex.Graphics
{
    /// <summary>
    /// An image brush.
    /// </summary>
    public sealed class ImageBrush : Brush
    {
        /// <summary>
        /// Gets the image containing the brush content.
        /// </summary>
        public Image Image { get; private set; }

        /// <summary>
        /// Gets the way image wraps across element boundaries.
        /// </summary>
        public WrapMode WrapMode { get; private set; }

        /// <summary>
        /// Creates new image brush using the image
        /// </summary>
        /// <param name="image">Associated image</param>
        public ImageBrush(Image image)
            : base(BrushType.Image)
        {
            Image = image;
            // Without an explicit mode the image is not wrapped; use the two-argument constructor
            // for any other wrapping.
            WrapMode = WrapMode.None;
        }

        /// <summary>
        /// Creates new image brush using the image and wrap mode
        /// </summary>
        /// <param name="image">Associated image</param>
        /// <param name="wrapMode">Wrap mode</param>
        public ImageBrush(Image image, WrapMode wrapMode)
            : base(BrushType.Image)
        {
            Image = image;
            WrapMode = wrapMode;
        }
    }
}
