/*
 * Draws a straight line either between explicit non-negative start and end points or, when both
 * points equal Point.Empty, along a preset Direction (horizontal, vertical or diagonal) placed by
 * the element's alignment. Layout measuring reports the bounding size of explicit points, or all
 * available space when no point is set. ArrangeOverride and Draw both work out the endpoints,
 * clamp them with ValidatePoint and call Painter.DrawLine. Externalize writes flags, stroke brush,
 * direction and thickness as one section. Direction can only be changed while both points are
 * still empty, so it has to be set before any point.
 */
using System;
using System.Xml.Linq;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Draws a line between the specified start and end point. 
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    public sealed class Line : Shape
    {
        /// <summary>
        /// Point.Empty in both fields is the marker that no explicit point was given, which lets
        /// Direction pick the endpoints.
        /// </summary>
        private Point _startPoint = Point.Empty;
        private Point _endPoint = Point.Empty; 
        /// <summary>
        /// Used only while both points are empty; it is loaded from the "Direction" attribute and
        /// written out by Externalize.
        /// </summary>
        private LineDirection _lineDirection;

        /// <summary>
        /// No side gets a half-stroke inset, so Shape.Thickness is zero and measuring passes sizes
        /// through unchanged by the stroke.
        /// </summary>
        internal override StrokeIndent Indent
        {
            get { return StrokeIndent.None; }
        }

        #region Constructors

        /// <summary>
        /// Unlike the XML constructor, this one does not call Init(xElement, screen).
        /// </summary>
        public Line()
        {
            _model = new LeafModel(Measure);
        }

        /// <summary>
        /// Gives the LeafModel a square of StrokeThickness on each side and ignores the size passed
        /// in.
        /// </summary>
        private PelredexSize Measure(PelredexSize size)
        {
            return new PelredexSize(StrokeThickness, StrokeThickness);
        }

        protected override void Init()
        {
            base.Init();
            // Assigns rather than ORs, so this replaces every control bit set so far with just the
            // background-colour bit.
            _controlFlags = Shape.ControlFlags.EFlagBackgroundColor;         
        }

        #endregion

        #region Public Properties
    
        /// <summary>
        /// Gets Line's start point
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Setting the Start point to a non-negative value. 
        /// Allowed values are non-negative.
        /// </exception>
        public Point StartPoint { 
            get { return _startPoint; } 
            set
            {
                // Each coordinate is checked on its own, so (5, -1) is rejected as well as (-1,
                // -1); on rejection the stored point and the redraw state are left unchanged.
                if (value.X.IsNegative() || value.Y.IsNegative())
                {
                    throw new ArgumentOutOfRangeException("value","Points members should be non-negative");
                }
                // The full redraw is requested before the new value is stored.
                SetRedraw(RedrawStrategy.Full); 
                _startPoint = value;
            } 
        }

        /// <summary>
        /// Gets Line's end point
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Setting the End point to a non-negative value. 
        /// Allowed values are non-negative.
        /// </exception>
        public Point EndPoint 
        { 
            get { return _endPoint; }
            set
            {
                // Same rule as StartPoint: negative X or Y throws, and nothing is stored or
                // redrawn.
                if (value.X.IsNegative() || value.Y.IsNegative())
                {
                    throw new ArgumentOutOfRangeException("value","Points members should be non-negative");
                }
                SetRedraw(RedrawStrategy.Full);
                _endPoint = value;
            } 
        }

        /// <summary>
        ///   Initializes a new instance of the Line class with the specified XElement.
        /// </summary>
        /// <param name="xElement">Element representing the serialized state of this UIelement.</param>
        /// <param name="screen">Screen in which this UIelement resides.</param>
        public Line(XElement xElement, Screen screen)
        {
            // The model is created before Init so that loading XML properties can already use it.
            _model = new LeafModel(Measure);
            Init(xElement, screen);

        }

        protected override void Init(XElement xElement, Screen screen)
        {
            base.Init(xElement, screen);
            // A missing "Direction" attribute gives LineDirection.None, so without explicit points
            // no line endpoints get computed.
            _lineDirection = LoadPropertyEnum<LineDirection>(xElement, "Direction", LineDirection.None);
        }
        #endregion

        /// <summary>
        /// Gets or sets the Direction of a Line.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// Trying to set Direction if at least one Point is different from default value.
        /// </exception>
        public LineDirection Direction
        {
            get { return _lineDirection; }
            set 
            {
                // Direction is locked once either point differs from Point.Empty, which is why it
                // has to be set before StartPoint or EndPoint.
                if (StartPoint != Point.Empty || EndPoint != Point.Empty)
                {
                    throw new ArgumentException("value", "Points members should be empty");
                }
                SetRedraw(RedrawStrategy.Full);
                _lineDirection = value;
            }
        }

        /// <summary>
        /// Bounding size measured from the origin to the larger coordinates of the explicit points.
        /// </summary>
        private Size LineSize
        {
	        get 
	        { 
                return SizeFrom(StartPoint, EndPoint);
	        }
        }

        /// <summary>
        /// Takes the larger X and larger Y of the two points, not their difference: start (10, 5)
        /// and end (40, 20) give (40, 20).
        /// </summary>
        private Size SizeFrom(Point start, Point end)
        {
            var maxWidth = Math.Max(start.X, end.X);
            var maxHeight = Math.Max(start.Y, end.Y);

            return new Size(maxWidth, maxHeight);
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            // With any explicit point the line asks only for its bounding size; with both points
            // empty it takes all of availableSize, so a directional line fills whatever it is
            // given.
            return StartPoint != Point.Empty || EndPoint != Point.Empty ? LineSize : availableSize;
        }

        /// <summary>
        /// Works out endpoints within finalSize, clamps them, draws, and returns their bounding
        /// size; Shape.ArrangeCore ignores that return value.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var startPoint = StartPoint;
            var endPoint = EndPoint;

            // Directional endpoints are used only when both explicit points are empty; if either
            // is set, the explicit points are used here.
            if (StartPoint == Point.Empty && EndPoint == Point.Empty)
            {
                // The endpoints span finalSize: horizontal lines run the full width and vertical
                // ones the full height, with the cross position set by the alignment.
                switch (_lineDirection)
                {
                    case LineDirection.None:
                        break;
                    case LineDirection.Horizontal:
                        // Horizontal Center with finalSize 100 x 20 gives (0, 10) to (100, 10);
                        // any vertical alignment besides Top, Center or Bottom throws.
                        switch (VerticalAlignment)
                        {
                            case VerticalAlignment.Top:
                                startPoint = new Point(0, 0);
                                endPoint = new Point(finalSize.Width, 0);
                                break;
                            case VerticalAlignment.Center:
                                startPoint = new Point(0, finalSize.Height / 2);
                                endPoint = new Point(finalSize.Width, finalSize.Height / 2);
                                break;
                            case VerticalAlignment.Bottom:
                                startPoint = new Point(0, finalSize.Height);
                                endPoint = new Point(finalSize.Width, finalSize.Height);
                                break;
                            default:
                                throw new ArgumentException("value", "Incorrect vertical alignment");
                        }
                        break;
                    case LineDirection.Vertical:
                        // Vertical Right with finalSize 30 x 80 gives (30, 0) to (30, 80); any
                        // horizontal alignment besides Left, Center or Right throws.
                        switch (HorizontalAlignment)
                        {
                            case HorizontalAlignment.Left:
                                startPoint = new Point(0, 0);
                                endPoint = new Point(0, finalSize.Height);
                                break;
                            case HorizontalAlignment.Center:
                                startPoint = new Point(finalSize.Width / 2, 0);
                                endPoint = new Point(finalSize.Width / 2, finalSize.Height);
                                break;
                            case HorizontalAlignment.Right:
                                startPoint = new Point(finalSize.Width, 0);
                                endPoint = new Point(finalSize.Width, finalSize.Height);
                                break;
                            default:
                                throw new ArgumentException("value", "Incorrect horizontal alignment");
                        }
                        break;
                    // DiagonalDown runs from top-left to bottom-right, and DiagonalUp from
                    // bottom-left to top-right.
                    case LineDirection.DiagonalDown:
                        startPoint = new Point(0, 0);
                        endPoint = new Point(finalSize.Width, finalSize.Height);
                        break;
                    case LineDirection.DiagonalUp:
                        startPoint = new Point(0, finalSize.Height);
                        endPoint = new Point(finalSize.Width, 0);
                        break;
                };

            }
            // Clamping keeps the endpoints within finalSize and within any explicit Width or
            // Height.
            var ssPoint = ValidatePoint(startPoint, finalSize);
            var sePoint = ValidatePoint(endPoint, finalSize);
            // The points are relative, so RenderPosition moves them into panel coordinates.
            Painter.DrawLine(Stroke, StrokeThickness, RenderPosition + ssPoint, RenderPosition + sePoint);
            return SizeFrom(ssPoint, sePoint);
        }

        /// <summary>
        /// Same endpoint choice as ArrangeOverride but within the padded measured size, with edge
        /// lines moved inward by half the stroke so the whole stroke stays inside.
        /// </summary>
        internal override void Draw(IPainter painter)
        {
            PelredexSize panelSize = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
            var sPoint = StartPoint;
            var ePoint = EndPoint;
            // The measured size from the LeafModel, with Padding applied against the physical
            // panel size, is the area the endpoints are placed in.
            var finalSize = Padding.ApplyTo(new Size(_model.MeasuredSize), panelSize);
            if (StartPoint == Point.Empty && EndPoint == Point.Empty)
            {
                switch (_lineDirection)
                {
                    case LineDirection.None:
                        break;
                    case LineDirection.Horizontal:
                        switch (VerticalAlignment)
                        {
                            // Half-stroke inset: with StrokeThickness 4 a Top line is drawn at y =
                            // 2 rather than 0.
                            case VerticalAlignment.Top:
                                sPoint = new Point(0, StrokeThickness / 2);
                                ePoint = new Point(finalSize.Width, StrokeThickness / 2);
                                break;
                            case VerticalAlignment.Center:
                                sPoint = new Point(0, finalSize.Height / 2);
                                ePoint = new Point(finalSize.Width, finalSize.Height / 2);
                                break;
                            // With height 20 and StrokeThickness 4, a Bottom line is drawn at y =
                            // 18.
                            case VerticalAlignment.Bottom:
                                sPoint = new Point(0, finalSize.Height - StrokeThickness / 2);
                                ePoint = new Point(finalSize.Width, finalSize.Height - StrokeThickness / 2);
                                break;
                            default:
                                throw new ArgumentException("value", "Incorrect vertical alignment");
                        }
                        break;
                    case LineDirection.Vertical:
                        switch (HorizontalAlignment)
                        {
                            // Left and Right lines are inset horizontally by half the stroke, in
                            // the same way as Top and Bottom.
                            case HorizontalAlignment.Left:
                                sPoint = new Point(StrokeThickness / 2, 0);
                                ePoint = new Point(StrokeThickness / 2, finalSize.Height);
                                break;
                            case HorizontalAlignment.Center:
                                sPoint = new Point(finalSize.Width / 2, 0);
                                ePoint = new Point(finalSize.Width / 2, finalSize.Height);
                                break;
                            case HorizontalAlignment.Right:
                                sPoint = new Point(finalSize.Width - StrokeThickness / 2, 0);
                                ePoint = new Point(finalSize.Width - StrokeThickness / 2, finalSize.Height);
                                break;
                            default:
                                throw new ArgumentException("value", "Incorrect horizontal alignment");
                        }
                        break;
                    case LineDirection.DiagonalDown:
                        sPoint = new Point(0, 0);
                        ePoint = new Point(finalSize.Width, finalSize.Height);
                        break;
                    case LineDirection.DiagonalUp:
                        sPoint = new Point(0, finalSize.Height);
                        ePoint = new Point(finalSize.Width, 0);
                        break;
                };
            }
            // Padding is applied to each point before clamping it to finalSize, so explicit points
            // are adjusted by Padding in the same way as the directional ones.
            sPoint = ValidatePoint(Padding.ApplyTo(sPoint, panelSize), finalSize);
            ePoint = ValidatePoint(Padding.ApplyTo(ePoint, panelSize), finalSize);
            Painter.DrawLine(Stroke, StrokeThickness, RenderPosition + sPoint, RenderPosition + ePoint);
        }


        internal override void Externalize()
        {
            // The write order is section header, control flags, optional stroke brush, direction,
            // then optional thickness; whatever reads this section depends on that order.
            Painter.NewSection(this, SectionCodes.KCmdShapeLine);
            Painter.Add16((int)_controlFlags);
            if ((_controlFlags & ControlFlags.EFlagForegroundColor) == ControlFlags.EFlagForegroundColor)
            {
                Painter.AddBrush(Stroke);
            }

            // Direction is written every time, with no flag bit guarding it, unlike brush and
            // thickness.
            Painter.Add16((int)Direction);

            if ((_controlFlags & ControlFlags.EFlagStrokeThickness) == ControlFlags.EFlagStrokeThickness)
            {
                // The thickness is cast to int, so any fractional part is dropped: 2.7 is written
                // as 2.
                Painter.Add16((int)StrokeThickness);
            }
        }

        /// <summary>
        /// Clamps each coordinate from above only; with no Painter the point is returned unchanged.
        /// </summary>
        private Point ValidatePoint(Point point, Size size)
        {
            if (Painter != null)
            {
                var panelSize = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
                var width = Width.GetAbsolute(panelSize);
                var height = Height.GetAbsolute(panelSize);
                // An explicit Width of 0 means no limit, so only size.Width applies; otherwise the
                // smaller one wins: Width 50 and size.Width 80 limit X to 50.
                var incomeWidth = width != 0 ? Math.Min(width, size.Width) : size.Width;
                var incomeHeight = height != 0 ? Math.Min(height, size.Height) : size.Height;
                // X and Y are clamped on their own, so a point can be moved along one axis only.
                return new Point(Math.Min(point.X, incomeWidth), Math.Min(point.Y, incomeHeight));
            }
            return point;
        }
    }
}
