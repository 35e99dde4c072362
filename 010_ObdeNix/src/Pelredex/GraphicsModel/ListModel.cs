/*
 * Lays out child models in a single row or column: Measure works out this list's MeasuredSize and
 * measures each child on the way, then Arrange recursively arranges each child and sets its
 * Position. Measure settles the cross-axis size first, because fill-parent children need it as
 * their available size, then sums the list-axis size from the children's measured sizes. Arrange
 * reads MeasuredSize, so Measure must run first.
 */
using System.Collections.Generic;
namespace Pelredex.GraphicsModel
{
    internal class ListModel : BaseModel
    {
        /// <summary>
        /// Order here is layout order: Arrange places children one after another in this sequence.
        /// </summary>
        List<BaseModel> _children = new List<BaseModel>();

        internal PelredexOrientation Orientation
        {
            get;
            set;
        }

        internal void AddChild(BaseModel model)
        {
            _children.Add(model);
        }

        /// <summary>
        /// Index follows List.Insert rules, so an index greater than the child count throws.
        /// </summary>
        internal void AddChild(BaseModel model, int index)
        {
            _children.Insert(index, model);
        }

        internal void RemoveChild(BaseModel model)
        {
            _children.Remove(model);
        }


        internal override void Measure(PelredexSize size)
        {
            // hs and vs build up this list's outer width and height; hs0 and vs0 hold one child's
            // outer extent first and later the inner size passed to children.
            double hs = 0, vs = 0;
            double hs0; 
            double vs0;
            if(Orientation == PelredexOrientation.Vertical)
            {
                switch(HorizontalSizeComputing)
                {               
                case PelredexSizeComputing.FixedSize:
                    hs = Size.Width.Norm();
                    break;

                case PelredexSizeComputing.FillParent:
                    hs = (size.Width - Margin.Left - Margin.Right).Norm();
                    break;

                case PelredexSizeComputing.WrapContent:
                    // Wrap-content width is the widest non-fill child including its margins;
                    // fill-parent children are skipped because their width depends on this result.
                    // Example: children 40 and 60 wide with margins of 5 on each side give 70, and
                    // padding of 10 on each side makes hs 90.
                    foreach(var c in _children)
                    {
                        if(c.HorizontalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            c.Measure(new PelredexSize(0, 0));
                            hs0 = c.Margin.Left + c.MeasuredSize.Width + c.Margin.Right;
                            if(hs < hs0)
                                hs = hs0;
                        }
                    }
                    hs += Padding.Left + Padding.Right;
                    break;
                }

                // Inner width passed to children: in the example above 90 minus 20 gives 70, and
                // Norm keeps it at zero or more.
                hs0 = (hs - Padding.Left - Padding.Right).Norm();
                // Under wrap-content, non-fill children were already measured at (0, 0) above, so
                // only fill-parent ones are measured again, now against the inner width.
                if(HorizontalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    foreach(var c in _children)
                    {
                        if(c.HorizontalSizeComputing == PelredexSizeComputing.FillParent)
                            c.Measure(new PelredexSize(hs0, 0));
                    }
                }
                else
                {
                    foreach(var c in _children)
                    {
                        c.Measure(new PelredexSize(hs0, 0));
                    }
                }

                // Height is summed rather than maximised because a vertical list stacks its
                // children; fill-parent children add nothing to a wrap-content height.
                if(VerticalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    foreach(var c in _children)
                    {
                        if(c.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                            vs += c.Margin.Top + c.MeasuredSize.Height + c.Margin.Bottom;
                    }
                    vs += Padding.Top + Padding.Bottom;
                }
                else if(VerticalSizeComputing == PelredexSizeComputing.FixedSize)
                    vs = Size.Height.Norm();
                else
                    vs = (size.Height - Margin.Top - Margin.Bottom).Norm();
            }
            else
            {
                // Horizontal list: the same steps with the axes swapped, settling height first and
                // then summing widths.
                switch(VerticalSizeComputing)
                {               
                case PelredexSizeComputing.FixedSize:
                    vs = Size.Height.Norm();
                    break;

                case PelredexSizeComputing.FillParent:
                    vs = (size.Height - Margin.Top - Margin.Bottom).Norm();
                    break;

                case PelredexSizeComputing.WrapContent:
                    foreach(var c in _children)
                    {
                        if(c.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                        {
                            c.Measure(new PelredexSize(0, 0));
                            vs0 = c.Margin.Top + c.MeasuredSize.Height + c.Margin.Bottom;                            
                            if(vs < vs0)
                                vs = vs0;
                        }
                    }
                    vs += Padding.Top + Padding.Bottom;
                    break;
                }

                vs0 = (vs - Padding.Top - Padding.Bottom).Norm();
                if(VerticalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    foreach(var c in _children)
                    {
                        if(c.VerticalSizeComputing == PelredexSizeComputing.FillParent)
                            c.Measure(new PelredexSize(0, vs0));
                    }
                }
                else
                {
                    foreach(var c in _children)
                    {
                        c.Measure(new PelredexSize(0, vs0));
                    }
                }

                if(HorizontalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    foreach(var c in _children)
                    {
                        if(c.HorizontalSizeComputing != PelredexSizeComputing.FillParent)
                            hs += c.Margin.Left + c.MeasuredSize.Width + c.Margin.Right;
                    }
                    hs += Padding.Left + Padding.Right;
                }
                else if(HorizontalSizeComputing == PelredexSizeComputing.FixedSize)
                    hs = Size.Width.Norm();
                else
                    hs = (size.Width - Margin.Left - Margin.Right).Norm();
            }
            MeasuredSize = new PelredexSize(hs, vs);
        }


        internal override void Arrange()
        {
            double hs = MeasuredSize.Width - Padding.Left - Padding.Right;
            double vs = MeasuredSize.Height - Padding.Top - Padding.Bottom;
            // z is the running offset along the list axis; dz0 and dz1 are one child's alignment
            // offset on the cross axis.
            double dz0, dz1, z = 0;

            if(Orientation == PelredexOrientation.Vertical)
            {
                foreach(var c in _children)
                {
                    c.Arrange();
                    // Spare width is clamped at zero, so a child wider than the room gets offset
                    // 0. Example: inner width 100 and a child 30 wide with margins 5 and 5 leave
                    // 60; Center gives 30, Left gives 0, and any other alignment keeps 60, pushing
                    // the child to the right edge.
                    dz0 = (hs - c.Margin.Left - c.MeasuredSize.Width - c.Margin.Right).Norm();
                    switch(c.HorizontalAlignment)
                    {

                    case PelredexHorizontalAlignment.Center:
                        dz0 /= 2;
                        break;

                    case PelredexHorizontalAlignment.Left:
                        dz0 = 0;
                        break;
                    }
                    
                    // The cross axis is offset by alignment; a running offset is added along the
                    // list axis.
                    c.Position = new PelredexPoint(c.Margin.Left + dz0, z + c.Margin.Top);
                    // Advance by the child's full outer height so the next child starts below it.
                    z += c.Margin.Top + c.MeasuredSize.Height + c.Margin.Bottom;
                }
            }
            else
            {
                foreach(var c in _children)
                {
                    c.Arrange();
                    // Same spare-room rule vertically: Center halves it, Top zeroes it, and any
                    // other alignment keeps the full amount so the child sits at the bottom.
                    dz1 = (vs - c.Margin.Top - c.MeasuredSize.Height - c.Margin.Bottom).Norm();
                    switch(c.VerticalAlignment)
                    {

                    case PelredexVerticalAlignment.Center:
                        dz1 /= 2;
                        break;

                    case PelredexVerticalAlignment.Top:
                        dz1 = 0;
                        break;
                    }

                    c.Position = new PelredexPoint(z + c.Margin.Left, c.Margin.Top + dz1);
                    z += c.Margin.Left + c.MeasuredSize.Width + c.Margin.Right;
                }
            }
        }
    }
}
