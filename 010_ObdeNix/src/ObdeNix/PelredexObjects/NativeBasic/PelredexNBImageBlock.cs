/*
 * Draws an image block as a clipped canvas holding one image, sized by the leaf model through
 * Measure. Measure reports the padding plus the image's natural size, or, with Stretch, the image
 * scaled to fit the offered space. DrawControl builds the canvas and, when stretching, applies a
 * scale transform and stores the factor in _scale. It then either adds the image at once or
 * registers SetImage with the dispatcher so the image is added when it arrives. SetImage reads
 * _canvas and _scale, so DrawControl must have run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelredex.GraphicsModel;
using ObdeNix.Data;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    internal class PelredexNBImageBlock : PelredexNBObject
    {
        private Canvas _canvas;
        /// <summary>
        /// Stays 0 unless DrawControl applied a stretch transform; SetImage reads 0 as no scaling.
        /// </summary>
        private double _scale;

        public PelredexImageRef Image { get; set; }

        public bool Stretch { get; set; }

        public PelredexNBImageBlock()
            : base(PelredexCode.KCmdImageBlock)
        {
            _model = new LeafModel(Measure);
        }

        public PelredexSize Measure(PelredexSize size)
        {
            double imgWidth = Image.Size.Width;
            double imgHeigth = Image.Size.Height;

            if (Stretch)
            {
                // Starts infinite so that either positive dimension can lower it; if neither width
                // nor height is positive, no scaling is applied. Example: offered 200x100, padding
                // 10 on each side, image 50x50 gives min(180/50, 80/50) = 1.6, so the image
                // becomes 80x80 and the block 100x100.
                double scale = double.PositiveInfinity;

                if (size.Width > 0)
                {
                    scale = Math.Min(
                        (size.Width - Padding.Left - Padding.Right).Norm() / imgWidth,
                        scale);
                }

                if (size.Height > 0)
                {
                    scale = Math.Min(
                        (size.Height - Padding.Top - Padding.Bottom).Norm() / imgHeigth,
                        scale);
                }

                if (!double.IsInfinity(scale))
                {
                    imgWidth *= scale;
                    imgHeigth *= scale;
                }
            }
            
            return new PelredexSize(Padding.Left + imgWidth + Padding.Right, Padding.Top + imgHeigth + Padding.Bottom);
        }

        public override System.Windows.FrameworkElement DrawControl()
        {        
            _canvas = new Canvas();
            _canvas.ClipToBounds = true;

            double initialWidth = _model.MeasuredSize.Width - Padding.Left - Padding.Right;
            double initialHeight = _model.MeasuredSize.Height - Padding.Top - Padding.Bottom;

            if (Stretch && initialWidth > 0 && initialHeight > 0)
            {     
                // The canvas keeps unscaled units and the transform enlarges it, so its size is
                // the measured size divided by the scale. Example: measured 100x100 at scale 1.6
                // gives a 62.5x62.5 canvas that renders at 100x100.
                double scale = Math.Min(
                    initialWidth / Image.Size.Width,
                    initialHeight / Image.Size.Height);

                // scaling
                _canvas.RenderTransform = new ScaleTransform(scale, scale);
                _scale = scale;

                // Adding scaled dimensions
                _canvas.Width = _model.MeasuredSize.Width / scale;
                _canvas.Height = _model.MeasuredSize.Height / scale;
            }
            else
            {
                _canvas.Width = _model.MeasuredSize.Width;
                _canvas.Height = _model.MeasuredSize.Height;
            }

            Canvas.SetLeft(_canvas, _model.Position.X);
            Canvas.SetTop(_canvas, _model.Position.Y);

            // An image the dispatcher does not have yet is added later by the callback, after this
            // method has already returned the canvas.
            PelredexImageDescr? imgDescr = _dispatcher.GetImage(Image.ImageId);

            if (!imgDescr.HasValue)
            {
                _dispatcher.RegisterCallbackOnImage(Image.ImageId, SetImage);
            }
            else
            {
                SetImage(imgDescr.Value);
            }

            // Setting Canvas Background
            _canvas.Background = Background.GetBrush();
          
            return _canvas;
        }

        private void SetImage(PelredexImageDescr descr)
        {
            ////Add Image to canvas
            Image image = new Image();
            image.Source = descr.Image.Source;
            
            _canvas.Children.Add(image);

            // position in the canvas the scaled space
            double paddingLeft;
            double paddingTop;

            // Free space left after padding and the image's natural size, in the canvas's own
            // units; when scaled, the padding is divided by the scale to convert it. Example,
            // unscaled: a canvas 100 wide with padding 10 and an image 50 wide leaves 30.
            if (_scale == 0)
            {
                paddingLeft = _canvas.Width - Padding.Left - Image.Size.Width - Padding.Right;
                paddingTop = _canvas.Height - Padding.Top - Image.Size.Height - Padding.Bottom;
            }
            else
            {
                paddingLeft = _canvas.Width - Padding.Left / _scale - Image.Size.Width - Padding.Right / _scale;
                paddingTop = _canvas.Height - Padding.Top / _scale - Image.Size.Height - Padding.Bottom / (_scale);
            }

            // Left pins the image to the padding, Center takes half the free space, and any other
            // value keeps all of it. Continuing the example, Center puts the image at 10 + 15 =
            // 25.
            switch (HorizontalAlignment)
            {
                case PelredexHorizontalAlignment.Left:
                    paddingLeft = 0;
                    break;
                case PelredexHorizontalAlignment.Center:
                    paddingLeft /= 2;
                    break;
            }

            switch (VerticalAlignment)
            {
                case PelredexVerticalAlignment.Top:
                    paddingTop = 0;
                    break;
                case PelredexVerticalAlignment.Center:
                    paddingTop /= 2;
                    break;
            }

            //// positioning in the scaled space
            Canvas.SetLeft(image, (_scale == 0 ? Padding.Left : Padding.Left / _scale) + paddingLeft);
            Canvas.SetTop(image, (_scale == 0 ? Padding.Top : Padding.Top / _scale) + paddingTop);
        }
    }
}
