using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Net.Mime;
using System.Threading;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Wraps a GDI image with a process-wide ID, encoding format and caching policy, and binds it
    /// to the first painter that uses it.
    /// </summary>
    public sealed class Image
    {
        #region private
        /// <summary>
        /// abstract painter that owns this image - used to check correct/same ownership usage
        /// </summary>
        private AbstractPainter _owner;

        /// <summary>
        /// internal image counter
        /// </summary>
        internal static int imageID;

        #endregion

        #region internal

        /// <summary>
        /// the internal ID 
        /// </summary>
        internal readonly int ID;

        /// <summary>
        /// gdi image
        /// </summary>
        public System.Drawing.Image GdiImage;
        
        #endregion

        #region properties 

        internal ImageCache ClientCache { get; set; }

        /// <summary>
        /// type of the image, photo or line based
        /// </summary>
        public ImageType Type { get; set; }

        /// <summary>
        /// gets the size of the image, in pixels
        /// </summary>
        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        /// <summary>
        /// gets the width of the image, in pixels
        /// </summary>
        public double Width
        {
            get { return GdiImage.IsNull() ? 0 : GdiImage.Size.Width; }
        }

        /// <summary>
        /// gets the height of the image, in pixels
        /// </summary>
        public double Height
        {
            get { return GdiImage.IsNull() ? 0 : GdiImage.Size.Height; }
        }

        public EncodingFormat EncodingFormat { get; set; }

        public bool Persistent { get; set; }

        #endregion

        #region ctor

        /// <summary>
        /// initializzes a new instance of this class
        /// </summary>
        /// <param name="img">rich gdi image</param>
        /// <param name="encodingFormat">embedded encoding format</param>
        /// <param name="persistent">client-side caching policy</param>        
        public Image(System.Drawing.Image img, EncodingFormat encodingFormat, bool persistent)
        {
            ClientCache = ImageCache.NotCached;

            Persistent = persistent;

            Type = ImageType.PhotoImage;

            // Keeps its own clone, so the caller may dispose the image it passed in.
            GdiImage = (System.Drawing.Image)img.Clone();            

            EncodingFormat = encodingFormat;

            // The counter is a plain static increment, so IDs start at 1 and are unique only while
            // images are created from one thread.
            imageID++;

            ID = imageID;
        }

        /// <summary>
        /// initializzes a new instance of this class
        /// </summary>
        /// <param name="img">rich gfi image</param>
        public Image(System.Drawing.Image img, EncodingFormat encodingFormat)
            : this(img, encodingFormat, true)
        {
        }

        public Image(System.Drawing.Image img)
            : this(img, EncodingFormat.EFormatJpeg, true)
        {
        }

        public Image(byte[] buffer, int offset, int length, EncodingFormat encodingFormat, bool persistent)
        {
            ClientCache = ImageCache.NotCached;

            Persistent = persistent;

            // Only JPEG counts as a photo; every other format is treated as a line image.
            if (encodingFormat == EncodingFormat.EFormatJpeg)
                Type = ImageType.PhotoImage;
            else
                Type = ImageType.LineImage;            

            // GDI+ needs the stream kept open for the whole life of an image read from it; here
            // the stream is left open for as long as the image lives.
            var ms = new MemoryStream(buffer, offset, length);
            GdiImage = System.Drawing.Image.FromStream(ms);

            EncodingFormat = encodingFormat;

            imageID++;

            ID = imageID;
        }

        #endregion


        /// <summary>
        /// internal "destructor"
        /// </summary>
        ~Image()
        {
            // Runs on the finalizer thread; the image is never disposed in any other way.
            if (GdiImage.IsNotNull())
                GdiImage.Dispose();

            GdiImage = null;
        }

        public void UpdateSize(int width, int height)
        {
            System.Drawing.Image tmp = GdiImage;
            // The old image must stay alive until the resized copy has been made from it; only
            // then is it disposed.
            GdiImage = new System.Drawing.Bitmap(GdiImage, width, height);
            tmp.Dispose();
        }

        /// <summary>
        /// ensures that an image object is used within it's own abstract painter boundaries
        /// </summary>
        /// <param name="painter"></param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Exception thrown if ownership is violated")]
        internal void CheckOwner(AbstractPainter painter)
        {
            //set initial ownership of the image
            if (_owner == null)
                Interlocked.CompareExchange(ref _owner, painter, null);

            // The first painter becomes the owner through CompareExchange, so if two calls race
            // only one wins; any other painter gets an exception.
            if (!ReferenceEquals(painter, _owner))
                throw new ImageOwnerException("This image is used in another app instance. Use an image in just one app instance.");
        }

    }

    [Serializable]
    public class ImageOwnerException : Exception
    {
        public ImageOwnerException() { }       

        public ImageOwnerException(string message) : base(message) { }      
    }
}
