using Pelredex.GraphicsModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ObdeNix.PelredexObjects.Basic {
    /// <summary>
    /// A block of the map that stores a specific canvas object on it
    /// </summary>
    internal class PelredexBasicBlock {
        /// <summary>
        /// the image of this block
        /// </summary>
        private BitmapSource _image = null;
        /// <summary>
        /// the text of this block
        /// </summary>
        private BitmapSource _text = null;
        /// <summary>
        /// The Canvas object that stores this object
        /// </summary>
        private Canvas _canvas = null;

        /// <summary>
        /// The size of the block
        /// </summary>
        internal PelredexSize Size {
            get;
            set;
        }

        /// <summary>
        /// The image of this block
        /// </summary>
        public BitmapSource Image {
            // Write-only setter: it drops the cached canvas so the next GetBlock rebuilds it, and
            // the caller must add the new canvas to ParentCanvas again.
            set {
                _image = value;
                if (ParentCanvas != null) {
                    // Removing the old canvas first keeps a stale copy from staying visible beside
                    // the rebuilt one.
                    ParentCanvas.Children.Remove(_canvas);
                }
                _canvas = null;//Just recreate the canvas as we need to apply the image again
            }
        }

        /// <summary>
        /// The Position of the Image relative to the block's topleft hand position
        /// </summary>
        internal PelredexPoint ImageOffset {
            get;
            set;
        }

        /// <summary>
        /// The text of the block 
        /// </summary>
        public BitmapSource Text {
            // Same rule as Image: setting the text discards the cached canvas, so GetBlock must be
            // called again.
            set {
                _text = value;
                if (ParentCanvas != null) {
                    ParentCanvas.Children.Remove(_canvas);
                }
                _canvas = null;//Just recreate the canvas as we need to apply the image again
            }
        }

        /// <summary>
        /// The Position of the Text Image relative to the block's topleft hand position
        /// </summary>
        internal PelredexPoint TextOffset {
            get;
            set;
        }

        /// <summary>
        /// The parent canvas of this object.
        /// The Canvas should be added to this canvas. If the object is 
        /// updated, the canvas will update automatically
        /// </summary>
        public Canvas ParentCanvas {
            get;
            set;
        }

        /// <summary>
        /// Used to construct the canvas of this block, to add to the object when updating, you should pass it to the
        /// ParentCanvas.Childen.Add() function.
        /// </summary>
        /// <returns>Returns the freshly generated canvas</returns>
        public Canvas GetBlock() {
            // The canvas is cached. Changing Size, ImageOffset or TextOffset alone does not
            // rebuild it; only setting Image or Text does.
            if (_canvas == null) {
                _canvas = new Canvas();
                _canvas.Width = Size.Width;
                _canvas.Height = Size.Height;
                // A null image or text adds no child, so an empty block is a bare canvas of the
                // given size.
                if (_image != null) {
                    Image i = new Image();
                    i.Source = _image;
                    Canvas.SetLeft(i, ImageOffset.X);
                    Canvas.SetTop(i, ImageOffset.Y);
                    _canvas.Children.Add(i);
                }
                // Added after the image, so the text is drawn on top of it.
                if (_text != null) {
                    Image i = new Image();
                    i.Source = _text;
                    Canvas.SetLeft(i, TextOffset.X);
                    Canvas.SetTop(i, TextOffset.Y);
                    _canvas.Children.Add(i);
                }
            }
            return _canvas;
        }
    }
}
