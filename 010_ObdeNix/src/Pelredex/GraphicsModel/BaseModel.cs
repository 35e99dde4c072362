/*
 * Base for layout models, holding position, margin, padding, alignment and sizing mode for each
 * axis. Measure is left to each subclass, while Arrange does nothing unless a subclass overrides
 * it.
 */
namespace Pelredex.GraphicsModel
{
    abstract class BaseModel 
    {
        internal abstract void Measure(PelredexSize size);

        internal BaseModel()
        {
            // Both axes start as FillParent until a caller sets another mode.
            VerticalSizeComputing = PelredexSizeComputing.FillParent;
            HorizontalSizeComputing = PelredexSizeComputing.FillParent;
        }

        internal PelredexSize MeasuredSize { get; set; }

        internal PelredexPoint Position { get; set; }
        internal PelredexThickness Margin { get; set; }
        internal PelredexThickness Padding { get; set; }
        internal PelredexPoint? Origin { get; set; }
        internal PelredexSize Size { get; set; }

        internal PelredexVerticalAlignment VerticalAlignment { get; set; }
        internal PelredexHorizontalAlignment HorizontalAlignment { get; set; }

        internal PelredexSizeComputing VerticalSizeComputing { get; set; }
        internal PelredexSizeComputing HorizontalSizeComputing { get; set; }

        internal virtual void Arrange()
        {}
    }    
}
