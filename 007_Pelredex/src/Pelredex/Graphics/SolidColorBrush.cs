namespace Pelredex.Graphics
{
    /// <summary>
    /// A solid color brush.
    /// </summary>
    public sealed class SolidColorBrush : Graphics.Brush
    {
        /// <summary>
        /// Gets the color of brush.
        /// </summary>
        public Graphics.Color Color { get; private set; }

        /// <summary>
        /// Create new brush with speciffied color
        /// </summary>
        /// <param name="color"></param>
        public SolidColorBrush(Graphics.Color color)
            : base(BrushType.Color)
        {
            // The base call fixes the kind to BrushType.Color; the colour is set only here.
            Color = color;
        }
    }
}
