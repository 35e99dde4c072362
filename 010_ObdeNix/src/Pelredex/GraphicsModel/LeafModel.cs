/*
 * Sizes a model without children, using a measuring function supplied at construction to find its
 * natural size on any WrapContent axis. FixedSize and FillParent axes are resolved as in the other
 * models. The function is called only when at least one axis wraps.
 */
using System;
namespace Pelredex.GraphicsModel
{
    class LeafModel : BaseModel
    {
        readonly Func<PelredexSize, PelredexSize> _measure;

        internal LeafModel(Func<PelredexSize, PelredexSize> measure)
        {
            _measure = measure;
        }

        internal override void Measure(PelredexSize size)
        {
            var width = 0.0;
            var height = 0.0;
            switch(HorizontalSizeComputing)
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

            if (HorizontalSizeComputing == PelredexSizeComputing.WrapContent || VerticalSizeComputing == PelredexSizeComputing.WrapContent)
            {
                // The function receives 0 for each wrapping axis, since width or height has not
                // been set there.
                var mesSize = _measure(new PelredexSize(width, height));
                if (HorizontalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    // A given size below 0.5 counts as unconstrained, so the natural size is used;
                    // otherwise the smaller of the two is used. Example: given 80 with natural 120
                    // yields 80, while given 0 or 200 yields 120.
                    if (size.Width < 0.5 || size.Width > mesSize.Width)
                        width = mesSize.Width.Norm();
                    else
                        width = size.Width.Norm();
                }
                if (VerticalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    if (size.Height < 0.5 || size.Height > mesSize.Height)
                        height = mesSize.Height.Norm();
                    else
                        height = size.Height.Norm();
                }
            }
            MeasuredSize = new PelredexSize(width, height);
        }
    }
}
