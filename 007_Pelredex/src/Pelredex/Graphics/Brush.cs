namespace Pelredex.Graphics
{
    /// <summary>
    /// Brush kinds; the value is the type byte a brush starts with on the wire.
    /// </summary>
    public enum BrushType
    {
        Color = 1,
        Gradient = 2,
        Image = 3
    }

    /// <summary>
    /// Base of the solid, gradient and image brushes.
    /// </summary>
    public abstract class Brush
    {
        public BrushType Type { get; private set; }

        protected Brush(BrushType type)
        {
            Type = type;
        }
    }
}
