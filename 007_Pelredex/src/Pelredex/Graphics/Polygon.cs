/*
 * Fills and outlines a polygon from a live list of non-negative points. Any change to the list
 * flags a redraw, and newly added points with a negative coordinate make the change handler throw.
 * The measured size is the largest X and largest Y over all points. Draw offsets each point by the
 * padded render position after clamping it. Externalize writes the raw points after the flags,
 * brush and thickness.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Represents a shape that consists of a series of line segments that connect to form a polygon.
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    public sealed class Polygon : Shape
    {
        
        /// <summary>
        /// Read-only field: the collection instance never changes, only its contents, so the
        /// handler attached in the constructor stays attached.
        /// </summary>
        readonly ObservableCollection<Point> _points = new ObservableCollection<Point>();
        
        protected override Size MeasureOverride(Size availableSize) { throw new NotSupportedException(); }
        protected override Size ArrangeOverride(Size finalSize) { throw new NotSupportedException(); }

        /// <summary>
        /// All four sides get a half-stroke inset in Shape's layout.
        /// </summary>
        internal override StrokeIndent Indent
        {
            get { return StrokeIndent.Left | StrokeIndent.Top | StrokeIndent.Right | StrokeIndent.Bottom; }
        }
        /// <summary>
        /// Represents a list of <see cref="Point"/> structures that define the outline of the polygon.
        /// </summary>
        public Collection<Point> Points
        {
            get { return _points; }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Polygon class 
        /// </summary>
        public Polygon()
        {
            // Unlike Ellipse and Rectangle, Polygon has no XML constructor here, so this is its
            // only setup path.
            _model = new LeafModel(Measure);
            // Transparent background is not supported on some rendering platforms because of some technical restrictions
            // To avoid ambiguity we are trying to set a custom white background
            if ((StandardFlags & StandardFlags.EFlagBackground) != StandardFlags.EFlagBackground &&
                Painter != null && Painter.UIModel == (int)PelredexUIModel.NativeBasic)
            {
                Fill = new SolidColorBrush(Colors.White);
            }
            // The handler is attached after Fill may have been set, so only later point edits
            // trigger it.
            _points.CollectionChanged += OnPointsCollectionChanged; 
        }

        #endregion
        
        /// <summary>
        /// Bounds start at 0, so an empty list measures 0 x 0; points (3, 8) and (10, 2) give 10 x
        /// 8.
        /// </summary>
        private PelredexSize Measure(PelredexSize size)
        {
            double maxX = 0, maxY = 0;

            foreach (Point point in _points)
            {
                if (point.X > maxX)
                {
                    maxX = point.X;
                }
                if (point.Y > maxY)
                {
                    maxY = point.Y;
                }
            }

            return new PelredexSize(maxX, maxY);
        }


        private void OnPointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The redraw is flagged before validation, so it is requested even when the change is
            // then rejected.
            SetRedraw(RedrawStrategy.This);
            // Only NewItems are checked, so removals and resets, which carry none, are never
            // rejected.
            bool isAnyPointNegative = e.NewItems != null && e.NewItems.Cast<Point>().Any(point => point.X.IsNegative() || point.Y.IsNegative());
            if (isAnyPointNegative)
            {
                throw new ArgumentOutOfRangeException("sender", "Points members should be non-negative");
            }
        }

        internal override void Draw(IPainter painter)
        {
            PelredexSize panelSize = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
            Size size = Padding.ApplyTo(new Size(_model.MeasuredSize), panelSize);
            Point pos = Padding.ApplyTo(RenderPosition, panelSize);
            // Deferred LINQ query: it is evaluated again by each ToArray call, so fill and outline
            // each get their own array.
            IEnumerable<Point> points = _points.Select(p => pos + ValidatePoint(p, size));
            Painter.FillPolygon(Fill, points.ToArray());
            Painter.DrawPolygon(Stroke, StrokeThickness, points.ToArray());
        }

        internal override void Externalize()
        {
            // Clears the attached flag on the element before the section is written.
            StandardFlags &= ~StandardFlags.EFlagAttached;
            Painter.NewSection(this, SectionCodes.KCmdShapePolygon);
            Painter.Add16((int)_controlFlags);

            if ((_controlFlags & ControlFlags.EFlagForegroundColor) == ControlFlags.EFlagForegroundColor)
            {
                Painter.AddBrush(Stroke);
            }

            if ((_controlFlags & ControlFlags.EFlagStrokeThickness) == ControlFlags.EFlagStrokeThickness)
            {
                Painter.Add16((int)StrokeThickness);
            }

            // The point count comes after the optional brush and thickness and before the points
            // themselves; the points are written unclamped, unlike in Draw.
            Painter.Add16(Points.Count);
            foreach (var point in Points)
            {
                Painter.AddPoint(point);
            }

        }

        /// <summary>
        /// Same clamp as Line.ValidatePoint: each coordinate is limited from above by the smaller
        /// of a non-zero explicit Width or Height and the given size.
        /// </summary>
        private Point ValidatePoint(Point point, Size size)
        {
            if (Painter != null)
            {
                var panelSize = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
                var width = Width.GetAbsolute(panelSize);
                var height = Height.GetAbsolute(panelSize);
                var incomeWidth = width != 0 ? Math.Min(width, size.Width) : size.Width;
                var incomeHeight = height != 0 ? Math.Min(height, size.Height) : size.Height;
                return new Point(Math.Min(point.X, incomeWidth), Math.Min(point.Y, incomeHeight));
            }
            return point;
        }
    }
}
