/*
 * Shows one Image as a leaf element. Its LeafModel measures it at the image's pixel size, and Draw
 * asks GetFragment for a bitmap fitted to the measured slot, then draws it at the render position
 * plus the fragment's offset. GetFragment either crops and aligns the image or, when Stretch is
 * on, scales it to fit. Externalize writes the element as a section holding the flag word and the
 * image. The XML constructor looks up the image by name through the Screen and reads the Stretch
 * flag.
 */
using System;
using System.Drawing;
using System.Xml.Linq;

namespace Pelredex.Graphics
{
    public sealed class ImageBlock : VisualElement
    {
        /// <summary>
        /// Layout runs through the LeafModel held in _model, so the element-level measure and
        /// arrange paths are not supported here.
        /// </summary>
        protected override Size MeasureCore(Size availableSize) { throw new System.NotSupportedException(); }
        protected override Size ArrangeCore(Size finalSize) { throw new System.NotSupportedException(); }

        #region private

        /// <summary>
        /// Bits of the 16-bit flag word written by Externalize; bit 15 (stretch) is the only one
        /// defined.
        /// </summary>
        [System.Flags]
        enum ControlFlags
        {
            //external image block flags
            EFlagStretchImage = 0x8000, //bit 15            
        };

        #endregion

        ControlFlags _controlFlags;
        
        Image _image = null;

        #region properties

        public bool Stretch
        {
            get{ return (_controlFlags & ControlFlags.EFlagStretchImage) == ControlFlags.EFlagStretchImage; }
            // Only this element is redrawn, since stretching changes the drawn fragment but not
            // the size Measure reports.
            set
            {
    
                SetRedraw(RedrawStrategy.This);
    
                if (value)
                    _controlFlags |= ControlFlags.EFlagStretchImage;
                else
                    _controlFlags &= ~ControlFlags.EFlagStretchImage;
            }
        }

        public Image Image
        {
            get { return _image; }
            // A full redraw is requested because a new image changes the measured size that
            // Measure reports.
            set 
            {                
                SetRedraw(RedrawStrategy.Full);
                _image = value;
            }
        }

        #endregion

        /// <summary>
        /// Callback for the LeafModel. It ignores the offered size and reports the image's pixel
        /// width and height, or 0×0 when no image is set.
        /// </summary>
        GraphicsModel.PelredexSize Measure(GraphicsModel.PelredexSize size)
        {
            var imageSize = this.Image != null ? this.Image.Size : new Size(0, 0);
            return new GraphicsModel.PelredexSize(imageSize.Width, imageSize.Height);
        }

        #region ctors

        public ImageBlock(System.Xml.Linq.XElement xElement, Screen screen)
        {            
            this._model = new GraphicsModel.LeafModel(Measure);

            Init(xElement, screen);            
        }

        protected override void Init(System.Xml.Linq.XElement xElement, Screen screen)
        {
            base.Init(xElement, screen);

            // An empty or missing Image attribute leaves the block without an image; a non-empty
            // name is looked up through screen.GetImage.
            var imageName = LoadPropertyString(xElement, "Image", "");

            if (!string.IsNullOrEmpty(imageName))
            {
                this.Image = screen.GetImage(imageName);
            }

            this.Stretch = LoadPropertyBool(xElement, "Stretch", false);
        }

        public ImageBlock()
        {
            this._model = new GraphicsModel.LeafModel(Measure);
            // Starts with no flags set, so Stretch is off.
            _controlFlags = 0;
        }
                
        public ImageBlock(Image src)
            : this()
        {
            this.Image = src;
        }        

        #endregion

        internal override void Draw(IPainter painter)
        {
            if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
                Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));

            Point classicPoint;
            bool cloneFlag;
                        
            // The source type is read before wrapping because the Image(System.Drawing.Image)
            // constructor always sets PhotoImage; copying it across keeps a line image typed as
            // one. With no image GetFragment returns null and only the background is drawn.
            ImageType type = Image.IsNull() ? default(ImageType) : Image.Type;
            var image = GetFragment(new Size(_model.MeasuredSize), out classicPoint, out cloneFlag);

            if (image.IsNotNull())
            {
                // Wrapping clones the fragment into a new Image. The fragment is disposed only
                // when cloneFlag shows that GetFragment made a fresh bitmap; otherwise it is the
                // source image's own GdiImage and must stay alive.
                var image2 = new Pelredex.Graphics.Image(image);
                image2.Type = type;
                Painter.DrawImage(image2, classicPoint + RenderPosition);
                if (cloneFlag)
                    image.Dispose();
            }
        }

        internal override void Externalize()
        {
            // Section layout: header, then the 16-bit flag word, then the image data.
            Painter.NewSection(this, SectionCodes.KCmdImageBlock);
            Painter.Add16((int)_controlFlags);
            Painter.AddImage(Image);
        }
                
        /// <summary>
        /// gets an image fragment that behaves testimonial
        /// </summary>
        /// <param name="aSize"></param>
        /// <returns></returns>
        private System.Drawing.Bitmap GetFragment(Size aSize, out Point aPoint, out bool cloneFlag)
        {
            #region preconditions

            // After logging, this returns null when there is no image, no GDI image, or a slot of
            // zero width or height; in those cases aPoint stays (0,0) and cloneFlag stays false.
            cloneFlag = false;

            aPoint = new Point();
            

            if (Image.IsNull())
            {
                Painter.LogWrite("Image is NULL");
                return null;
            }

            if (Image.GdiImage.IsNull())
            {
                Painter.LogWrite("GdiImage is NULL");
                return null;
            }

            if ((aSize.Width == 0) || (aSize.Height == 0))
            {
                Painter.LogWrite("Wrong size");
                return null;
            }

            #endregion

            // When the slot exactly matches the image size, the source bitmap itself is returned
            // uncopied and cloneFlag stays false. Every later path returns a new bitmap, except
            // the stretch path at ratio 1.
            var imgSize = this.Image.GdiImage.IsNotNull() ? MetricsHelper.FromGdi(Image.GdiImage.Size) : new Size();

            //1.1 dummy copy
            if (aSize == imgSize) return (System.Drawing.Bitmap)Image.GdiImage;

            //2. regular copy
            cloneFlag = true;

            // Without stretching, each axis either shifts the image inside a larger slot (cx, cy)
            // or crops it from an offset when the image is larger (xOffset, yOffset). Left and Top
            // alignment keep both at 0, and so does any axis whose content is wrapped.
            if (!Stretch)
            {

                double yOffset = 0, //offset start
                       xOffset = 0, //offset start                       

                       cy = 0,
                       cx = 0;

                if (!WrapContentH)
                    switch (HorizontalAlignment)
                    {
                        case Pelredex.Graphics.HorizontalAlignment.Left:
                            break;

                        // Example: with a slot width of 100, an image 60 wide gives xHelper 20, so
                        // the image is drawn 20 in. An image 140 wide gives -20, so 20 pixels are
                        // cut from the left and the middle 100 are kept.
                        case Pelredex.Graphics.HorizontalAlignment.Center:

                            var xHelper = (aSize.Width - imgSize.Width) / 2;

                            if (xHelper < 0)
                                xOffset = -xHelper;
                            else
                                cx = xHelper;

                            break;

                        // Right alignment uses the whole width difference. In a slot of 100, an
                        // image of 60 is shifted by 40, and an image of 140 loses its leftmost 40
                        // pixels.
                        case Pelredex.Graphics.HorizontalAlignment.Right:

                            var yHelper = (aSize.Width - imgSize.Width);

                            if (yHelper < 0)
                                xOffset = -yHelper;
                            else
                                cx = yHelper;

                            break;
                    }

                if (!WrapContentV)
                    switch (VerticalAlignment)
                    {
                        case Pelredex.Graphics.VerticalAlignment.Top:
                            break;

                        case Pelredex.Graphics.VerticalAlignment.Center:

                            var xHelper = (aSize.Height - imgSize.Height) / 2;

                            if (xHelper < 0)
                                yOffset = -xHelper;
                            else
                                cy = xHelper;

                            break;

                        // The same rule as Right applies on the vertical axis: the whole height
                        // difference becomes either a downward shift or a crop from the top.
                        case Pelredex.Graphics.VerticalAlignment.Bottom:

                            var yHelper = (aSize.Height - imgSize.Height);

                            if (yHelper < 0)
                                yOffset = -yHelper;
                            else
                                cy = yHelper;

                            break;
                    }

                //3. we will set the frag pos based on asize?                                
                aPoint = new Point(cx, cy);

                // The crop rectangle starts at the offsets and, on each axis, is no larger than
                // either the slot or the image.
                var maxWidth = (int)System.Math.Min(aSize.Width, imgSize.Width);
                var maxHeight = (int)System.Math.Min(aSize.Height, imgSize.Height);

                var cnImage = ((Bitmap)Image.GdiImage).Clone(new System.Drawing.Rectangle((int)xOffset, (int)yOffset, maxWidth, maxHeight), Image.GdiImage.PixelFormat);

                return cnImage;
            }
            else
            {//stretch image to fit
                //calucate max stretch ratio
                var ratio = System.Math.Min(aSize.Width / Image.GdiImage.Width, aSize.Height / Image.GdiImage.Height);

                //fix for dummy controls in grid
                if (UIModel == 2)
                    ratio = System.Math.Min(ratio, 1);

                // The ratio is the smaller of the two axis scales, so the image keeps its aspect
                // ratio and fits the slot; when UIModel is 2 it is also capped at 1. At exactly 1
                // the source bitmap is returned uncopied and aPoint stays (0,0). Example: a slot
                // of 200×100 and an image of 100×100 give min(2, 1) = 1.
                if (ratio == 1)
                {
                    cloneFlag = false;
                    return _image.GdiImage as Bitmap;
                }

                //orign fix
                var imgWidth = ratio * imgSize.Width;
                var imgHeight = ratio * imgSize.Height;

                // Example: a slot of 50×100 and an image of 100×100 give ratio 0.5 and a new 50×50
                // bitmap; with vertical Center alignment the offset is (100 - 50) / 2 = 25.
                var bitmap = new System.Drawing.Bitmap(Image.GdiImage, (int)imgWidth, (int)imgHeight);

                double horizOffset = 0;
                double vertOffset = 0;

                if (HorizontalAlignment == Graphics.HorizontalAlignment.Center)
                    horizOffset = (aSize.Width - imgWidth) / 2;
                else if (HorizontalAlignment == Graphics.HorizontalAlignment.Right)
                    horizOffset = (aSize.Width - imgWidth);

                if (VerticalAlignment == Graphics.VerticalAlignment.Center)
                    vertOffset = (aSize.Height - imgHeight) / 2;
                else if (VerticalAlignment == Graphics.VerticalAlignment.Bottom)
                    vertOffset = aSize.Height - imgHeight;

                aPoint = new Point(horizOffset, vertOffset);

                return bitmap;

            }
        }

        protected override void OnScreenResizeEventOverride()
        {
            SetRedraw(RedrawStrategy.Full);
        }
    }
}
