/*
 * Stacks children one after another along a single axis chosen by Orientation. As Arrange shows,
 * Horizontal places them top to bottom and any other value places them left to right. Measure
 * resolves the cross axis first, from the widest or tallest child when wrapping, and then the
 * stacking axis. On that axis FillParent children split equally the room the others leave, or,
 * when wrapping, the size is the sum of the other children's outer sizes. Arrange advances a
 * running offset by each child's outer size and aligns the child across the stack. It reads
 * MeasuredSize, so Measure must run first.
 */
using System.Collections.Generic;

namespace Pelredex.GraphicsModel
{
    class LinearLayoutModel : BaseModel
    {

        /// <summary>
        /// Children in stacking order, which is the order Arrange places them in.
        /// </summary>
        List<BaseModel> _children = new List<BaseModel>();
        public PelredexOrientation Orientation { get; set; }
        internal void AddChild(BaseModel model)
        {
            _children.Add(model);
        }

        internal void AddChild(BaseModel model, int index)
        {
            // List.Insert requires index between 0 and Count and throws
            // ArgumentOutOfRangeException otherwise.
            _children.Insert(index, model);
        }

        internal void RemoveChild(BaseModel model)
        {
            _children.Remove(model);
        }

        internal override void Measure(PelredexSize size)
        {
            var width = 0.0;
            var height = 0.0;
            var awidth = 0.0;
            var aheight = 0.0;


            // With Horizontal, width is the cross axis and height the stacking axis.
            if (Orientation == PelredexOrientation.Horizontal)
            {
                switch (HorizontalSizeComputing)
                {
                    case PelredexSizeComputing.FixedSize:
                        width = Size.Width.Norm();
                        break;
                    case PelredexSizeComputing.FillParent:
                        width = (size.Width - Margin.Left - Margin.Right).Norm();
                        break;
                    case PelredexSizeComputing.WrapContent:
                        // The wrapped width is the widest outer width among children not filling
                        // horizontally, each measured with zero size, plus padding; horizontally
                        // filling children do not widen the stack.
                        foreach (var child in _children)
                        {
                            if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent)
                            {
                                child.Measure(new PelredexSize(0.0, 0.0));
                                var wi = child.Margin.Left + child.MeasuredSize.Width + child.Margin.Right;
                                if (width < wi)
                                    width = wi;
                            }
                        }
                        width += Padding.Left + Padding.Right;
                        break;
                }
                awidth = (width - Padding.Left - Padding.Right).Norm();
                // When wrapping, children not filling horizontally were already measured above, so
                // only horizontal fillers that do not fill vertically are measured now; otherwise
                // every child not filling vertically is measured with the inner width and zero
                // height.
                if (HorizontalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    foreach (var child in _children)
                    {
                        if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent && child.HorizontalSizeComputing == PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(awidth, 0.0));
                        }
                    }
                }
                else
                {
                    foreach (var child in _children)
                    {
                        if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(awidth, 0.0));
                        }
                    }
                }

                if (VerticalSizeComputing != PelredexSizeComputing.WrapContent)
                {
                    switch (VerticalSizeComputing)
                    {
                        case PelredexSizeComputing.FixedSize:
                            height = Size.Height.Norm();
                            break;
                        case PelredexSizeComputing.FillParent:
                            height = (size.Height - Margin.Top - Margin.Bottom).Norm();
                            break;
                    }
                    // Stacking room is the inner height minus the outer heights of children not
                    // filling vertically, split equally among the vertical fillers. Example: inner
                    // height 200 with other children of 50 and 30 leaves 120, so two fillers get
                    // 60 each.
                    aheight = (height - Padding.Top - Padding.Bottom).Norm();
                    //calc only fill parents
                    int num = 0;
                    foreach (var child in _children)
                    {

                        if (child.VerticalSizeComputing == PelredexSizeComputing.FillParent)
                        {
                            num += 1;

                        }
                        else
                        {
                            aheight -= child.Margin.Top + child.MeasuredSize.Height + child.Margin.Bottom;
                        }
                    }
                    aheight = aheight.Norm();
                    // With no vertical fillers the room is not divided and nothing uses it.
                    if (num > 0)
                        aheight /= num;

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
                    // The wrapped height sums the outer heights of children not filling
                    // vertically, plus padding; vertical fillers are measured with zero size and
                    // add nothing here, though Arrange still advances past their measured height.
                    foreach (var child in _children)
                    {
                        if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            height += child.Margin.Top + child.MeasuredSize.Height + child.Margin.Bottom;
                        }
                        else
                        {
                            child.Measure(new PelredexSize(0.0, 0.0));
                        }
                    }
                    height += Padding.Top + Padding.Bottom;
                }
            }
            else
            {
                // Otherwise children sit left to right: height becomes the cross axis and width
                // the stacking axis, handled by the same steps with the axes swapped.
                switch (VerticalSizeComputing)
                {
                    case PelredexSizeComputing.FixedSize:
                        height = Size.Height.Norm();
                        break;
                    case PelredexSizeComputing.FillParent:
                        height = (size.Height - Margin.Top - Margin.Bottom).Norm();
                        break;
                    case PelredexSizeComputing.WrapContent:
                        foreach (var child in _children)
                        {
                            if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                            {
                                child.Measure(new PelredexSize(0.0, 0.0));
                                var hi = child.Margin.Top + child.MeasuredSize.Height + child.Margin.Bottom;
                                if (height < hi)
                                    height = hi;
                            }
                        }
                        height += Padding.Top + Padding.Bottom;
                        break;
                }
                aheight = (height - Padding.Top - Padding.Bottom).Norm();

                if (VerticalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    foreach (var child in _children)
                    {
                        // When wrapping, only vertical fillers that do not fill horizontally are
                        // measured here, with zero width and the inner height; otherwise every
                        // child not filling horizontally gets that size.
                        if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent && child.VerticalSizeComputing == PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(0.0, aheight));
                        }
                    }
                }
                else
                {
                    foreach (var child in _children)
                    {
                        if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(0.0, aheight));
                        }
                    }
                }

                if (HorizontalSizeComputing != PelredexSizeComputing.WrapContent)
                {
                    switch (HorizontalSizeComputing)
                    {
                        case PelredexSizeComputing.FixedSize:
                            width = Size.Width.Norm();
                            break;
                        case PelredexSizeComputing.FillParent:
                            width = (size.Width - Margin.Left - Margin.Right).Norm();
                            break;
                    }
                    // Horizontal fillers split equally what the inner width leaves after the other
                    // children's outer widths; e.g. 300 minus children of 100 and 80 gives two
                    // fillers 60 each.
                    awidth = (width - Padding.Left - Padding.Right).Norm();
                    //calc only fill parents
                    int num = 0;
                    foreach (var child in _children)
                    {

                        if (child.HorizontalSizeComputing == PelredexSizeComputing.FillParent)
                        {
                            num += 1;

                        }
                        else
                        {
                            awidth -= child.Margin.Left + child.MeasuredSize.Width + child.Margin.Right;
                        }
                    }
                    awidth = awidth.Norm();
                    if (num > 0)
                        awidth /= num;

                    foreach (var child in _children)
                    {
                        if (child.HorizontalSizeComputing == PelredexSizeComputing.FillParent)
                        {
                            child.Measure(new PelredexSize(awidth, aheight));
                        }
                    }
                }
                else
                {
                    // The wrapped width sums the outer widths of children not filling
                    // horizontally, plus padding; horizontal fillers are measured with zero size
                    // and add nothing.
                    foreach (var child in _children)
                    {
                        if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            width += child.Margin.Left + child.MeasuredSize.Width + child.Margin.Right;
                        }
                        else
                        {
                            child.Measure(new PelredexSize(0.0, 0.0));
                        }
                    }
                    width += Padding.Left + Padding.Right;
                }
            }

            MeasuredSize = new PelredexSize(width, height);
        }

        /// <summary>
        /// Places children in list order relative to this model's top-left corner, arranging each
        /// child before its Position is set.
        /// </summary>
        internal override void Arrange()
        {
            var awidth = MeasuredSize.Width - Padding.Left - Padding.Right;
            var aheight = MeasuredSize.Height - Padding.Top - Padding.Bottom;
            
            if (Orientation == PelredexOrientation.Horizontal)
            {
                // y runs down the stack from Padding.Top, and only horizontal alignment is
                // applied: Center halves the leftover inner width, Left drops it, and any other
                // alignment keeps it.
                double y = Padding.Top;
                foreach (var child in _children)
                {
                    child.Arrange();

                    var x = (awidth - child.Margin.Left - child.MeasuredSize.Width - child.Margin.Right).Norm();
                    switch (child.HorizontalAlignment)
                    {
                        case PelredexHorizontalAlignment.Center:
                            x /= 2.0;                            
                            break;
                        case PelredexHorizontalAlignment.Left:
                            x = 0;
                            break;
                    }
                    child.Position = new PelredexPoint(Padding.Left + child.Margin.Left + x, y + child.Margin.Top);
                    // Advances by the child's full outer height, so the next child starts below
                    // this one's bottom margin.
                    y += child.Margin.Top + child.MeasuredSize.Height + child.Margin.Bottom;
                } 
            }
            else
            {
                // Side by side, x runs right from Padding.Left and only vertical alignment is
                // applied: Top drops the leftover inner height, Center halves it, and any other
                // alignment keeps it.
                double x = Padding.Left;
                foreach (var child in _children)
                {
                    child.Arrange();

                    var y = (aheight - child.Margin.Top - child.MeasuredSize.Height - child.Margin.Bottom).Norm();
                    switch (child.VerticalAlignment)
                    {
                        case PelredexVerticalAlignment.Center:
                            y /= 2.0;
                            break;
                        case PelredexVerticalAlignment.Top:
                            y = 0;
                            break;
                    }
                    child.Position = new PelredexPoint(x + child.Margin.Left, Padding.Top + child.Margin.Top + y);
                    // Advances by the child's outer width, so the next child begins after this
                    // one's right margin.
                    x += child.Margin.Left + child.MeasuredSize.Width + child.Margin.Right;
                }
            }
        }
    }
}
