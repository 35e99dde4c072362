/*
 * Draws an ellipse that fills exactly the size its layout model gives it, using the base
 * Background as fill and ForegroundColor as outline.
 */
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using Pelredex.GraphicsModel;
using ObdeNix.Data;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    /// <summary>
    /// Ellipse is an emulated object. It doesn't register and does not have its own protocol.
    /// </summary>
    class PelredexNBEllipse : PelredexNBObject
    {
        #region Constructors

        public PelredexNBEllipse()
            : base(PelredexCode.KCmdShapeEllipse)
        {
            ForegroundColor = new PelredexColorBrush(255, 0, 0, 0);
            _model = new LeafModel(Measure);
        }

        #endregion

        #region Properties

        public PelredexBrush ForegroundColor { get; set; }

        public int StrokeThickness { get; set; }

        /// <summary>
        /// Returns the offered size unchanged, so the ellipse has no natural size of its own. An
        /// offered 40 by 20 yields a 40 by 20 ellipse.
        /// </summary>
        public PelredexSize Measure(PelredexSize size)
        {
            return size;
        }

        public override FrameworkElement DrawControl()
        {
            // A new Ellipse is created on every call, so redrawing never reuses an element that
            // already has a parent.
            Ellipse element = new Ellipse();
            element.Width = _model.MeasuredSize.Width;
            element.Height = _model.MeasuredSize.Height;
            element.Fill = Background.GetBrush();
            element.Stroke = ForegroundColor.GetBrush();

            // StrokeThickness defaults to 0, which draws no visible outline.
            element.StrokeThickness = StrokeThickness;
            Canvas.SetLeft(element, _model.Position.X);
            Canvas.SetTop(element, _model.Position.Y);

            return element;
        }
        #endregion
    }

}
