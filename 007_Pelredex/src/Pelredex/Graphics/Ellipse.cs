using System;
using System.Xml.Linq;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Ellipse is a Shape element that describes an ellipse or a circle.
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    public sealed class Ellipse : Shape
    {
       
        protected override Size MeasureOverride(Size availableSize) { throw new NotSupportedException(); }
        protected override Size ArrangeOverride(Size finalSize) { throw new NotSupportedException(); }

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the Ellipse class.
        /// </summary>
        public Ellipse()
        {
            // The layout model calls Measure, so _model must exist before Init reads any
            // properties.
            _model = new LeafModel(Measure);

            // Transparent background is not supported on some rendering platforms because of some technical restrictions
            // To avoid ambiguity we are trying to set a custom white background
            if ((StandardFlags & StandardFlags.EFlagBackground) != StandardFlags.EFlagBackground &&
                Painter != null && Painter.UIModel == (int)PelredexUIModel.NativeBasic)
            {
                Fill = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Initializes a new instance of the Ellipse class with the specified XElement.
        /// </summary>
        /// <param name="xElement">Element representing the serialized state of this UIelement.</param>
        /// <param name="screen">Screen in which this UIelement resides.</param>
        public Ellipse(XElement xElement, Screen screen)
        {
            _model = new LeafModel(Measure);
            Init(xElement, screen);
        }

        #endregion
        
        private PelredexSize Measure(PelredexSize size)
        {
            // Measured size is twice the stroke thickness in both directions, e.g. 3 gives 6 x 6,
            // enough for the stroke on both sides.
            return new PelredexSize(StrokeThickness * 2, StrokeThickness * 2);
        }

        internal override StrokeIndent Indent
        {
            get { return StrokeIndent.Left | StrokeIndent.Top | StrokeIndent.Right | StrokeIndent.Bottom; }
        }

        internal override void Draw(IPainter painter)
        {
            PelredexSize panelSize = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
            Rect irect = Padding.ApplyTo(new Rect(RenderPosition, new Size(_model.MeasuredSize)), panelSize);
            double thicknessOffset = StrokeThickness / 2.0d;
            // The rectangle shrinks by half a stroke on every side so a stroke centred on the
            // outline stays inside the bounds; thickness 4 on 100 x 50 gives 96 x 46 at offset
            // 2,2.
            irect = new Rect(irect.X + thicknessOffset, irect.Y + thicknessOffset, irect.Width - thicknessOffset * 2, irect.Height - thicknessOffset * 2);
            Painter.FillEllipse(Fill, irect); 
            Painter.DrawEllipse(Stroke, StrokeThickness, irect);
        }

        internal override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdShapeEllipse);
            // Field order is flags, stroke brush if the foreground bit is set, then thickness as a
            // whole number; a fractional thickness is cut off.
            Painter.Add16((int)_controlFlags);

            if ((_controlFlags & ControlFlags.EFlagForegroundColor) == ControlFlags.EFlagForegroundColor)
            {
                Painter.AddBrush(Stroke);
            }

            if ((_controlFlags & ControlFlags.EFlagStrokeThickness) == ControlFlags.EFlagStrokeThickness)
            {
                Painter.Add16((int)StrokeThickness);
            }
        }
    }
}
