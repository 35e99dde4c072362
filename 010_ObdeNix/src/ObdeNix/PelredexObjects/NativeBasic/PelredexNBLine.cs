/*
 * Draws a straight line inside its measured box. Vertical and horizontal lines measure to the
 * stroke thickness across and to the offered length along, while diagonals take the whole offered
 * box and run corner to corner. DrawControl reads the model's measured size and position, so
 * measuring and arranging must come first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Pelredex.GraphicsModel;
using ObdeNix.Data;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    internal class PelredexNBLine : PelredexNBObject
    {
        public PelredexBrush ForegroundColor { get; set; }

        public double StrokeThickness { get; set; }

        public PelredexDirectionDraw Direction { get; set; }

        public PelredexNBLine()
            : base(PelredexCode.KCmdShapeLine)
        {
            ForegroundColor = new PelredexColorBrush(255, 0, 0, 0);
            _model = new LeafModel(Measure);
        }

        public PelredexSize Measure(PelredexSize size)
        {
            // If it is a vertical or horizontal line, measure corresponding to its size, otherwise returns default size
            if (Direction == PelredexDirectionDraw.Vertical)
            {
                // Example: a thickness of 2 offered 100x50 measures 2x50.
                size = new PelredexSize(StrokeThickness, size.Height);
            }
            else if (Direction == PelredexDirectionDraw.Horizontal)
            {
                size = new PelredexSize(size.Width, StrokeThickness);
            }         

            return size;
        }

        public override System.Windows.FrameworkElement DrawControl()
        {      
            Line line = new Line();
            line.Width = _model.MeasuredSize.Width;
            line.Height = _model.MeasuredSize.Height;

            Canvas.SetLeft(line, _model.Position.X);
            Canvas.SetTop(line, _model.Position.Y);

            // Set color and line style
            line.Stroke = ForegroundColor.GetBrush();
            line.StrokeThickness = StrokeThickness;

            // Set the Points of the line
            switch (Direction)
            {
                // DiagonalDown runs from top-left to bottom-right, DiagonalUp from bottom-left to
                // top-right. A direction matched by no case leaves all four points at 0, giving a
                // zero-length line.
                case PelredexDirectionDraw.DiagonalDown:
                    line.X1 = 0;
                    line.Y1 = 0;
                    line.X2 = line.Width;
                    line.Y2 = line.Height;
                    break;
                case PelredexDirectionDraw.DiagonalUp:
                    line.X1 = 0;
                    line.Y1 = line.Height;
                    line.X2 = line.Width;
                    line.Y2 = 0;
                    break;
                case PelredexDirectionDraw.Vertical:
                    // The stroke is centered on the line, so placing it at half the thickness
                    // keeps it within the measured width. Example: a thickness of 4 covers x = 0
                    // to 4 in a box 4 wide.
                    line.X1 = StrokeThickness / 2;
                    line.Y1 = 0;
                    line.X2 = StrokeThickness / 2;
                    line.Y2 = line.Height;
                    break;
                case PelredexDirectionDraw.Horizontal:
                    line.X1 = 0;
                    // Same centering as the vertical case, applied along the height.
                    line.Y1 = StrokeThickness / 2;
                    line.X2 = line.Width;
                    line.Y2 = StrokeThickness / 2;
                    break;
            }

            return line;
        }
    }
}
