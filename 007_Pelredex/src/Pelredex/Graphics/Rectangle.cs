using System;
using System.Xml.Linq;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Describes a rectangle shape. Scalable.
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    public sealed class Rectangle : Shape
    {
       
        protected override Size MeasureOverride(Size availableSize) { throw new NotSupportedException(); }
        protected override Size ArrangeOverride(Size finalSize) { throw new NotSupportedException(); }

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the Rectangle class.
        /// </summary>
        public Rectangle()
        {
            _model = new LeafModel(Measure);
        }

        protected override void Init()
        {
            // The white fill is set in the parameterless Init, not in the constructor as in
            // Ellipse and Polygon.
            base.Init();
            // Transparent background is not supported on some rendering platforms because of some technical restrictions
            // To avoid ambiguity we are trying to set a custom white background
            if ((StandardFlags & StandardFlags.EFlagBackground) != StandardFlags.EFlagBackground &&
                Painter != null && Painter.UIModel == (int)PelredexUIModel.NativeBasic)
            {
                Fill = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Initializes a new instance of the Rectangle class with the specified XElement.
        /// </summary>
        /// <param name="xElement">Element representing the serialized state of this UIelement.</param>
        /// <param name="screen">Screen in which this UIelement resides.</param>
        public Rectangle(XElement xElement, Screen screen)
        {
            _model = new LeafModel(Measure);
            Init(xElement, screen);
        }

        #endregion
        
        private PelredexSize Measure(PelredexSize size)
        {
            return new PelredexSize(StrokeThickness * 2, StrokeThickness * 2);
        }

        internal override StrokeIndent Indent
        {
            get { return StrokeIndent.Left | StrokeIndent.Top | StrokeIndent.Right | StrokeIndent.Bottom; }
        }

        internal override void Draw(IPainter painter)
        {
            PelredexSize panelSize = new PelredexSize(Painter.PhysicalWidth,Painter.PhysicalHeight);
            Rect irect = Padding.ApplyTo(new Rect(RenderPosition, new Size(_model.MeasuredSize)),panelSize);
            double thicknessOffset = StrokeThickness / 2.0d;
            // Insets by half a stroke on each side, as in Ellipse; thickness 2 on 40 x 20 gives 38
            // x 18 at offset 1,1.
            irect = new Rect(irect.X + thicknessOffset, irect.Y + thicknessOffset, irect.Width - thicknessOffset * 2, irect.Height - thicknessOffset * 2);
            Painter.FillRectangle(Fill, irect); 
            Painter.DrawRectangle(Stroke, StrokeThickness, irect);
        }

        internal override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdShapeRectangle);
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
