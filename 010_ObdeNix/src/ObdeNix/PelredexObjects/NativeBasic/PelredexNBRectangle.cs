/*
 * Draws a rectangle that fills its measured box at the model position, filled with Background and
 * outlined with ForegroundColor at StrokeThickness.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Pelredex.GraphicsModel;
using ObdeNix.Data;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    internal class PelredexNBRectangle : PelredexNBObject
    {
        public PelredexBrush ForegroundColor { get; set; }

        public double StrokeThickness { get; set; }

        public PelredexNBRectangle()
            : base(PelredexCode.KCmdShapeRectangle)
        {
            ForegroundColor = new PelredexColorBrush(255, 0, 0, 0);
            _model = new LeafModel(Measure);
        }

        /// <summary>
        /// Takes whatever size is offered, so the parent's layout alone sets the rectangle's size.
        /// </summary>
        public PelredexSize Measure(PelredexSize size)
        {
            // Return its actual measure
            return size;
        }

        public override System.Windows.FrameworkElement DrawControl()
        {      
            Rectangle rectangle = new Rectangle();
            rectangle.Width = _model.MeasuredSize.Width;
            rectangle.Height = _model.MeasuredSize.Height;

            Canvas.SetLeft(rectangle, _model.Position.X);
            Canvas.SetTop(rectangle, _model.Position.Y);
  
            // Set color and line style
            rectangle.Fill = Background.GetBrush();
            rectangle.Stroke = ForegroundColor.GetBrush();
            // WPF draws a rectangle's stroke inside its bounds, so a thick outline shrinks the
            // filled area instead of enlarging the element.
            rectangle.StrokeThickness = StrokeThickness;

            return rectangle;
        }
    }
}
