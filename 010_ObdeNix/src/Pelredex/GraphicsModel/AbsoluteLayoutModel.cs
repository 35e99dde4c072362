/*
 * Lays out child models at free positions inside a padded box. Measure sizes this model and its
 * children, and Arrange then places each child either at its own Origin offset or by its
 * alignment. Each axis is sized on its own. FixedSize takes the model's own Size and FillParent
 * takes the size handed down minus margins. A WrapContent axis comes from how far the children
 * reach, so children that do not fill that axis are measured first, and the filling ones only
 * afterwards against the resulting inner area. Arrange reads MeasuredSize, so Measure must run
 * before it.
 */
using System.Collections.Generic;

namespace Pelredex.GraphicsModel
{
    class AbsoluteLayoutModel : BaseModel
    {
        List<BaseModel> _children = new List<BaseModel>();

        internal void AddChild(BaseModel model)
        {
            _children.Add(model);
        }

        internal void RemoveChild(BaseModel model)
        {
            // List.Remove drops only the first occurrence of the reference and does nothing if it
            // is absent.
            _children.Remove(model);
        }

        internal override void Measure(PelredexSize size)
        {
            // A WrapContent axis keeps 0 here until the children have been measured; awidth and
            // aheight become the inner sizes, size minus Padding, handed to children.
            var width = 0.0;
            var height = 0.0;
            var awidth = 0.0;
            var aheight = 0.0;
            switch (HorizontalSizeComputing)
            {
                case PelredexSizeComputing.FixedSize:
                    width = Size.Width.Norm();
                    break;
                case PelredexSizeComputing.FillParent:
                    width = (size.Width - Margin.Left - Margin.Right).Norm();
                    break;
            }
            switch (VerticalSizeComputing)
            {
                case PelredexSizeComputing.FixedSize:
                    height = Size.Height.Norm();
                    break;
                case PelredexSizeComputing.FillParent:
                    height = (size.Height - Margin.Top - Margin.Bottom).Norm();
                    break;
            }

            // One branch per combination of wrapping axes; in each, children whose size depends on
            // this model's inner area are measured only after that area is known.
            if (HorizontalSizeComputing == PelredexSizeComputing.WrapContent)
            {
                if (VerticalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    //measure everything but the fill-parents, tricky, position matters!!!
                    foreach (var child in _children)
                    {
                        // First pass: every child that does not fill both axes gets a zero size,
                        // so its own content decides its extent; a child filling one axis only is
                        // measured here and again below.
                        if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent ||
                            child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(0.0, 0.0));
                        }
                    }
                    // Only children not filling an axis count toward the wrapped size on it, so a
                    // fill-parent child cannot enlarge the box it fills.
                    width = MeasureWidth();
                    height = MeasureHeight();
                    awidth = (width - Padding.Left - Padding.Right).Norm();
                    aheight = (height - Padding.Top - Padding.Bottom).Norm();
                    foreach (var child in _children)
                    {
                        // Second pass: children filling either axis are measured against the inner
                        // area just derived.
                        if (child.HorizontalSizeComputing == PelredexSizeComputing.FillParent ||
                            child.VerticalSizeComputing == PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(awidth, aheight));
                        }
                    }
                }
                else
                {
                    // Height is already known, so children not filling horizontally get the inner
                    // height and zero width, and the width then follows from their extents.
                    aheight = (height - Padding.Top - Padding.Bottom).Norm();
                    foreach (var child in _children)
                    {
                        if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(0.0, aheight));
                        }
                    }
                    width = MeasureWidth();
                    awidth = (width - Padding.Left - Padding.Right).Norm();

                    foreach (var child in _children)
                    {
                        if (child.HorizontalSizeComputing == PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(awidth, aheight));
                        }
                    }
                }
            }
            else
            {
                if (VerticalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    // Width is already known, so children not filling vertically get the inner
                    // width and zero height before the height is derived from them.
                    awidth = width - Padding.Left - Padding.Right;
                    foreach (var child in _children)
                    {
                        if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(awidth, 0.0));
                        }
                    }
                    height = MeasureHeight();
                    aheight = (height - Padding.Top - Padding.Bottom).Norm();
                    foreach (var child in _children)
                    {
                        if (child.VerticalSizeComputing == PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(awidth, aheight));
                        }
                    }
                }
                else
                {
                    // Both axes are known up front, so a single pass measures every child against
                    // the inner area.
                    awidth = (width - Padding.Left - Padding.Right).Norm();
                    aheight = (height - Padding.Top - Padding.Bottom).Norm();
                    foreach (var child in _children)
                    {
                        child.Measure(new PelredexSize(awidth, aheight));
                    }
                }
            }
            MeasuredSize = new PelredexSize(width, height);
        }

        /// <summary>
        /// Returns the farthest right edge among children not filling horizontally, plus horizontal
        /// padding. A child with an Origin reaches Origin.X + width + Margin.Right, and its
        /// Margin.Left is ignored; otherwise it reaches Margin.Left + width + Margin.Right.
        /// Example: a child at X 10 with width 30 and right margin 5 reaches 45, and one with
        /// margins 2 and width 50 reaches 54, so padding 4 and 4 give 62. With no such child the
        /// result is just the padding.
        /// </summary>
        double MeasureWidth()
        {
            double result = 0.0;
            foreach (var child in _children)
            {
                if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent)
                {
                    double wi;
                    if (child.Origin != null)
                    {
                        wi = child.Origin.Value.X + child.MeasuredSize.Width + child.Margin.Right;
                    }
                    else
                    {
                        wi = child.Margin.Left + child.MeasuredSize.Width + child.Margin.Right;
                    }
                    if (wi > result)
                        result = wi;
                }
            }
            result += Padding.Left + Padding.Right;
            return result;
        }

        /// <summary>
        /// Vertical counterpart of MeasureWidth: the lowest bottom edge among children not filling
        /// vertically, using Origin.Y when set and Margin.Top otherwise, plus vertical padding.
        /// </summary>
        double MeasureHeight()
        {
            double result = 0.0;
            foreach (var child in _children)
            {
                if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                {
                    double he;
                    if (child.Origin != null)
                    {
                        he = child.Origin.Value.Y + child.MeasuredSize.Height + child.Margin.Bottom;
                    }
                    else
                    {
                        he = child.Margin.Top + child.MeasuredSize.Height + child.Margin.Bottom;
                    }
                    if (he > result)
                        result = he;
                }
            }
            result += Padding.Top + Padding.Bottom;
            return result;
        }

        /// <summary>
        /// Positions are offsets from this model's own top-left corner, because this model's
        /// Position is never added; the MeasuredSize of this model and every child must already be
        /// set by Measure.
        /// </summary>
        internal override void Arrange()
        {
            var awidth = MeasuredSize.Width - Padding.Left - Padding.Right;
            var aheight = MeasuredSize.Height - Padding.Top - Padding.Bottom;
            foreach (var child in _children)
            {
                child.Arrange();
                if (child.Origin != null)
                {
                    // An Origin places the child directly inside the padding; its margins and
                    // alignment are not applied.
                    child.Position = new PelredexPoint(Padding.Left + child.Origin.Value.X, Padding.Top + child.Origin.Value.Y);
                }
                else
                {
                    // Leftover horizontal room after the child's outer width, clamped at 0 so an
                    // oversized child starts at its left margin.
                    var x = awidth - child.Margin.Left - child.MeasuredSize.Width - child.Margin.Right;
                    if (x < 0)
                        x = 0.0;

                    // Center halves the leftover, Left drops it, and any other alignment keeps all
                    // of it, which pushes the child to the right end of the inner area. Example:
                    // inner width 100, margins 5 and 5 and width 40 leave 50, so Center gives 25
                    // and the child's X is Padding.Left + 30.
                    switch (child.HorizontalAlignment)
                    {
                        case PelredexHorizontalAlignment.Center:
                            x /= 2.0;
                            break;
                        case PelredexHorizontalAlignment.Left:
                            x = 0;
                            break;
                    }

                    // The vertical leftover follows the same rule: Center halves it, Top drops it,
                    // and any other alignment keeps it, which puts the child at the bottom.
                    var y = aheight - child.Margin.Top - child.MeasuredSize.Height - child.Margin.Bottom;
                    if (y < 0)
                        y = 0.0;
                    switch (child.VerticalAlignment)
                    {
                        case PelredexVerticalAlignment.Center:
                            y /= 2.0;
                            break;
                        case PelredexVerticalAlignment.Top:
                            y = 0;
                            break;
                    }
                    child.Position = new PelredexPoint(Padding.Left + child.Margin.Left + x, Padding.Top + child.Margin.Top + y);
                }
            }
        }
    }
}
