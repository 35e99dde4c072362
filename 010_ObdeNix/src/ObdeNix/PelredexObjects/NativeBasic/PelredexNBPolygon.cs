/*
 * Draws a filled polygon from Points inside its measured box, using Background for the fill and
 * ForegroundColor for the outline.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Pelredex.GraphicsModel;
using ObdeNix.Data;


namespace ObdeNix.PelredexObjects.NativeBasic
{
    internal class PelredexNBPolygon : PelredexNBObject
    {
        public PelredexBrush ForegroundColor { get; set; }

		public int StrokeThickness { get; set; }

        public PointCollection Points { get; set; }

        public PelredexNBPolygon()
            : base(PelredexCode.KCmdShapePolygon)
        {
            ForegroundColor = new PelredexColorBrush(255, 0, 0, 0);
            _model = new LeafModel(Measure);
        }

        /// <summary>
        /// Takes whatever size is offered, so the polygon's box is set by its parent and not by its
        /// points.
        /// </summary>
        public PelredexSize Measure(PelredexSize size)
        {
            // Return its actual measure
            return size;
        }

        public override System.Windows.FrameworkElement DrawControl()
        {
            Polygon polygon = new Polygon();
            polygon.Width = _model.MeasuredSize.Width;
            polygon.Height = _model.MeasuredSize.Height;

            // Points are used as given, relative to the element's top-left corner, which sits at
            // the model position.
            Canvas.SetLeft(polygon, _model.Position.X);
            Canvas.SetTop(polygon, _model.Position.Y);

            // Set color and line style
            polygon.Fill = Background.GetBrush();
            polygon.Stroke = ForegroundColor.GetBrush();
            polygon.StrokeThickness = StrokeThickness;
            
            // Set the Points of the polygon
            polygon.Points = Points;

            return polygon;
        }
    }
}
