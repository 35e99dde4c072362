using System.Collections.Generic;
using System.Linq;

namespace Pelredex.Graphics
{
    /// <summary>
    /// A color gradient.
    /// </summary>
    public sealed class GradientBrush : Graphics.Brush
    {
        /// <summary>
        /// Gets the list of colors comprising the gradient.
        /// </summary>
        public List<Graphics.Color> Colors { get; private set; }

        /// <summary>
        /// Gets the list of colors' offsets within the gradient.
        /// </summary>
        public List<double> Offsets { get; private set; }

        /// <summary>
        /// Gets the direction of the gradient.
        /// </summary>
        public LineDirection Direction { get; private set; }

        /// <summary>
        /// Creates new brush by providing two colors and direction of gradient
        /// </summary>
        /// <param name="c1">Color at start of gradient</param>
        /// <param name="c2">Color at end of gradient</param>
        /// <param name="direction">Direction of gradient (from c1 to c2)</param>
        public GradientBrush(Graphics.Color c1, Graphics.Color c2, LineDirection direction)
            : base(BrushType.Gradient)
        {
            Direction = direction;
            Colors = new List<Graphics.Color> {c1, c2};
            // Two stops at the ends already span the full 0 to 1 range, so no padding is needed.
            Offsets = new List<double> {0, 1};
        }

        /// <summary>
        /// Creates new brush from lists of colors and offsets, adding boundary offsets where missing
        /// </summary>
        /// <param name="colors">List of colors of gradient</param>
        /// <param name="offsets">List of offsets in ascending order</param>
        /// <param name="direction">Direction of gradient</param>
        public GradientBrush(List<Graphics.Color> colors, List<double> offsets, LineDirection direction)
            : base(BrushType.Gradient)
        {
            Direction = direction;

            // Each colour pairs with the offset at the same index, so the two lists must match in
            // length.
            if (colors.Count != offsets.Count)
            {
                throw new System.ArgumentException("Wrong gradient parameters list");
            }
            // Starting from 0 rejects a negative first offset. Equal neighbouring offsets pass,
            // which gives a hard colour step.
            double prev = 0.0;
            for (int i = 0; i < colors.Count; i++)
            {
                if (offsets[i] < prev)
                {
                    throw new System.ArgumentException("Wrong offset order in parameters list");
                }
                prev = offsets[i];
            }
            // Copies are taken so the inserts below never change the caller's lists. Empty lists
            // pass the checks above, and First() then throws InvalidOperationException.
            this.Colors = colors.ToList();
            Offsets = offsets.ToList();
            // The stop lists are padded to cover 0 through 1 by repeating the edge colours. For
            // example, offsets 0.25 and 0.75 with colours A and B become 0, 0.25, 0.75, 1 with A,
            // A, B, B.
            if (Offsets.First() > 0.0)
            {
                Offsets.Insert(0, 0.0);
                this.Colors.Insert(0, this.Colors.First());
            }
            if (Offsets.Last() < 1.0)
            {
                Offsets.Add(1.0);
                this.Colors.Add(this.Colors.Last());
            }
        }
    }
}
