/*
 * Turns display-list brush descriptions into WPF brushes: each PelredexBrush subclass holds
 * decoded values and builds a System.Windows.Media Brush in GetBrush. Solid colors map their ARGB
 * bytes directly. Gradients pair a list of ushort positions with a list of colors by index. Image
 * brushes look up their image through an IDispatcher and, if it is not available yet, set the
 * image source later through a callback. Points and colors must be added in matching order and
 * count before a gradient brush is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ObdeNix.PelredexObjects;
using System.Windows;

namespace ObdeNix.Data
{
    public abstract class PelredexBrush
    {
        /// <summary>
        /// The color and gradient brushes build a new WPF object on each call, while the image
        /// brush reconfigures and returns its single instance.
        /// </summary>
        public abstract Brush GetBrush();
    }

    internal class PelredexColorBrush : PelredexBrush
    {
        /// <summary>
        /// With no alpha given, the color is fully opaque at alpha 255.
        /// </summary>
        public PelredexColorBrush(byte red, byte green, byte blue)
        {
            Color = new PelredexColor(255, red, green, blue);
        }

        public PelredexColorBrush(byte alpha, byte red, byte green, byte blue)
        {
            Color = new PelredexColor(alpha, red, green, blue);
        }

        public PelredexColorBrush(PelredexColor color)
        {
            Color = color;
        }

        public PelredexColor Color { get; set; }

        public override Brush GetBrush()
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(Color.alpha, Color.red, Color.green, Color.blue));
        }
    }

    internal class PelredexGradientBrush : PelredexBrush
    {
        public List<ushort> Points { get { return _points; } }
        public List<PelredexColor> Colors { get { return _colors; } }
      
        public IEnumerable<GradientStop> GradientStops
        {
            get
            {
                // Points and colors are matched by index, so a count mismatch yields null instead
                // of a partial list of stops.
                if (_points.Count != _colors.Count)
                { return null; }

                List<GradientStop> stops = new List<GradientStop>();

                for (int i = 0; i < _points.Count; ++i)
                {
                    // Positions are scaled from the ushort range to the 0..1 gradient offset, so 0
                    // becomes 0, 32768 becomes about 0.5, and 65535 becomes 1.
                    stops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(_colors[i].alpha, _colors[i].red, _colors[i].green, _colors[i].blue), _points[i] / (double)ushort.MaxValue));
                }

                return stops;
            }
        }

        public PelredexGradientOrientation Orientation { get; set; }

        public void AddPoint(ushort point)
        { _points.Add(point); }

        public void AddColor(PelredexColor color)
        { _colors.Add(color); }

        public override Brush GetBrush()
        {
            Point start = new Point();
            Point end = new Point();

            // Points are relative to the filled area's bounding box, where (0,0) is top-left and
            // (1,1) is bottom-right, so DiagonalUp runs from bottom-left to top-right.
            switch (Orientation)
            {
                case PelredexGradientOrientation.Vertical:
                    start = new Point(0, 0);
                    end = new Point(0, 1);                
                    break;

                case PelredexGradientOrientation.Horizontal:
                    start = new Point(0, 0);
                    end = new Point(1, 0);
                    break;

                case PelredexGradientOrientation.DiagonalUp:
                    start = new Point(0, 1);
                    end = new Point(1, 0);
                    break;

                case PelredexGradientOrientation.DiagonalDown:
                    start = new Point(0, 0);
                    end = new Point(1, 1);
                    break;
            }

            return new LinearGradientBrush()
            {
             GradientStops = new GradientStopCollection(GradientStops),
             MappingMode = BrushMappingMode.RelativeToBoundingBox,
             StartPoint = start,
             EndPoint = end
            };
        }

        private List<ushort> _points = new List<ushort>();
        private List<PelredexColor> _colors = new List<PelredexColor>();
    }

    /// <summary>
    /// PelredexBrush implementing Image brush on top of ObdeNix Backend
    /// </summary>
    internal class PelredexImageBrush : PelredexBrush
    {
        public PelredexImageBrush()
        {
        }

        public PelredexImageRef ImageRef { get; set; }

        public PelredexImageWrapMode WrapMode { get; set; }

        public ObdeNix.PelredexObjects.IDispatcher Dispatcher { get; set; }

        /// <summary>
        /// One ImageBrush is kept for each instance, so a callback that arrives after GetBrush
        /// returns can still set the source on the brush already handed out.
        /// </summary>
        private ImageBrush _brush = new ImageBrush();

        public override Brush GetBrush()
        {
            switch (WrapMode)
            {
                case PelredexImageWrapMode.None:
                    _brush.Stretch = Stretch.None;
                    _brush.TileMode = TileMode.None;

                    break;

                case PelredexImageWrapMode.Scale:
                    _brush.Stretch = Stretch.Fill;
                    _brush.TileMode = TileMode.None;
                    break;

                case PelredexImageWrapMode.Tile:
                    _brush.Stretch = Stretch.None;
                    _brush.TileMode = TileMode.Tile;
                    // The viewport uses absolute units and the image's own size, so each tile
                    // shows the image at its natural size.
                    _brush.Viewport = new Rect(0, 0, ImageRef.Size.Width, ImageRef.Size.Height);
                    _brush.ViewportUnits = BrushMappingMode.Absolute;
                    break;
            }

            // A missing value means the image is not known yet: the brush is returned without a
            // source, and SetImage fills the source in when the dispatcher calls back.
            PelredexImageDescr? descr = Dispatcher.GetImage(ImageRef.ImageId);

            if (descr.HasValue == false)
            { 
                Dispatcher.RegisterCallbackOnImage(ImageRef.ImageId, SetImage);
            }
            else
            {
                SetImage(descr.Value);
            }
            

            return _brush;
        }

        private void SetImage(PelredexImageDescr descr)
        {
            _brush.ImageSource = descr.Image.Source;
        }
    }
}
