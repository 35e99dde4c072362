/*
 * Sizes and positions one optional content model inside a padded box. Measure derives each axis
 * from this model's own Size, from the parent size minus margins, or, when wrapping, from the
 * content's outer size plus padding. It measures the content once against the inner area. Arrange
 * then aligns the content inside that inner area using MeasuredSize, so it must follow Measure.
 */
namespace Pelredex.GraphicsModel
{
    class ContainerModel : BaseModel
    {
        BaseModel _content;
        internal BaseModel Content { get { return _content; } set { _content = value; } }

        internal override void Measure(PelredexSize size)
        {
            var width = 0.0;
            var height = 0.0;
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

            // Without content a wrapping axis keeps size 0. When an axis wraps, its width or
            // height is still 0 at this point, so the content receives 0 minus padding, after
            // Norm, on that axis rather than any room given to this model.
            if (_content != null)
            {
                var awidth = (width - Padding.Left - Padding.Right).Norm();
                var aheight = (height - Padding.Top - Padding.Bottom).Norm();
                _content.Measure(new PelredexSize(awidth, aheight));

                // A wrapping axis is padding on both sides plus the content's margins and measured
                // size; e.g. padding 4 and 4, margins 2 and 2 and content width 50 give 62.
                if (HorizontalSizeComputing == PelredexSizeComputing.WrapContent)
                    width = Padding.Left + _content.Margin.Left + _content.MeasuredSize.Width + _content.Margin.Right + Padding.Right;

                if (VerticalSizeComputing == PelredexSizeComputing.WrapContent)
                    height = Padding.Top + _content.Margin.Top + _content.MeasuredSize.Height + _content.Margin.Bottom + Padding.Bottom;

            }

            MeasuredSize = new PelredexSize(width, height);
        }

        internal override void Arrange()
        {
            var awidth = MeasuredSize.Width - Padding.Left - Padding.Right;
            var aheight = MeasuredSize.Height - Padding.Top - Padding.Bottom;
            if (_content != null)
            {
                _content.Arrange();
                // Leftover inner room after the content's outer width: Center halves it, Left
                // drops it, and any other alignment keeps it, which puts the content at the right
                // end.
                var x = (awidth - _content.Margin.Left - _content.MeasuredSize.Width - _content.Margin.Right).Norm();
                switch (_content.HorizontalAlignment)
                {
                    case PelredexHorizontalAlignment.Center:
                        x /= 2;
                        break;
                    case PelredexHorizontalAlignment.Left:
                        x = 0;
                        break;
                }

                // The same rule applies vertically, with Top dropping the leftover.
                var y = (aheight - _content.Margin.Top - _content.MeasuredSize.Height - _content.Margin.Bottom).Norm();
                switch (_content.VerticalAlignment)
                {
                    case PelredexVerticalAlignment.Center:
                        y /= 2;
                        break;
                    case PelredexVerticalAlignment.Top:
                        y = 0;
                        break;
                }
                _content.Position = new PelredexPoint(Padding.Left + _content.Margin.Left + x, Padding.Top + _content.Margin.Top + y);
            }
        }
    }
}
