using System;
using System.Xml.Linq;
using System.Xml;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Represents an image button
    /// </summary>
    public sealed class ImageButton : VisualElement, IControl
    {
        protected override Size MeasureCore(Size availableSize) { throw new System.NotSupportedException(); }
        protected override Size ArrangeCore(Size finalSize) { throw new System.NotSupportedException(); }

        /// <summary>
        /// Written to the client as a 16-bit word; bit positions form part of the section layout.
        /// </summary>
        [Flags]
        internal enum ControlFlags
        {
            EFlagNone = 0,
            EFlagSelectedImage = 1 << 15,
            EFlagStretch = 1 << 14,
            EFlagBackground = 1 << 7
        }

        private ControlFlags _controlFlags;

        private Image _selectedImage;

        internal ImageButton.ControlFlags Flags { get { return _controlFlags; } }

        #region From Xml

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageButton"/> class.
        /// </summary>
        /// <param name="xElement">X element.</param>
        public ImageButton(XElement xElement, Screen screen)
        {
            _model = new Pelredex.GraphicsModel.LeafModel(Measure);
            Init(xElement, screen);
        }

       
        protected override void Init(XElement xElement, Screen screen)
        {
            base.Init(xElement, screen);

            Stretch = LoadPropertyBool(xElement, "Stretch", false);

            // An empty or missing name leaves the image null instead of asking the screen for it.
            string imageName = LoadPropertyString(xElement, "Image", "");
            if (!String.IsNullOrEmpty(imageName))
            {
                this.Image = screen.GetImage(imageName);
            }
            string selectedImageName = LoadPropertyString(xElement, "SelectedImage", "");
            if (!String.IsNullOrEmpty(selectedImageName))
            {
                this.SelectedImage = screen.GetImage(selectedImageName);
            }
        }
        #endregion


        /// <summary>
        /// The size is the larger of each dimension across both images, so switching between the
        /// normal and selected image does not change the layout. Example: 30x20 and 25x28 give
        /// 30x28. With no image, the size is 0x0.
        /// </summary>
        private Pelredex.GraphicsModel.PelredexSize Measure(Pelredex.GraphicsModel.PelredexSize size)
        {
            Size size2;
            if (Image != null)
            {
                if (SelectedImage != null)
                {
                    size2 = new Size((Image.Width >= SelectedImage.Width) ? Image.Width : SelectedImage.Width, (Image.Height >= SelectedImage.Height) ? Image.Height : SelectedImage.Height);
                }
                else
                {
                    size2 = Image.Size;
                }
            }
            else
            {
                if (SelectedImage != null)
                {
                    size2 = SelectedImage.Size;
                }
                else
                {
                    size2 = default(Size);
                }
            }
            return new Pelredex.GraphicsModel.PelredexSize(size2.Width, size2.Height);
        }
        
        #region Implemented abstract members

        internal override void Draw(IPainter painter)
        {
            // draw background (if any)
            if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
            {
                Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
            }

            painter.AddImageButton(this);
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Gets or sets the image when control is in normal state.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public Image Image { get; set; }

        /// <summary>
        /// Gets or sets the image when control is in selected state.
        /// </summary>
        /// <value>
        /// The selected image.
        /// </value>
        public Image SelectedImage { get { return _selectedImage; } set { _selectedImage = value; _controlFlags |= ControlFlags.EFlagSelectedImage; } }


        /// <summary>
        /// Gets or sets a value indicating whether to stretch the background image.
        /// </summary>
        /// <value>
        /// <c>true</c> if background image should be stretched; otherwise, <c>false</c>.
        /// </value>
        public bool Stretch { get { return (_controlFlags & ControlFlags.EFlagStretch) == ControlFlags.EFlagStretch; } set { if (value) _controlFlags |= ControlFlags.EFlagStretch; else _controlFlags &= ~ControlFlags.EFlagStretch; } }

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="ImageButton"/> class.
        /// </summary>
        public ImageButton()
        {
            _model = new Pelredex.GraphicsModel.LeafModel(Measure); 
        }

        protected override void Init()
        {
            base.Init();
            // Resets every flag, including Stretch and SelectedImage.
            _controlFlags = ControlFlags.EFlagNone;
        }

        internal override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdImageButton);
            Painter.Add16((int)_controlFlags);
            // The normal image is always written, with no flag, and comes before the selected
            // image.
            Painter.AddImage(Image);
            if ((_controlFlags & ControlFlags.EFlagSelectedImage) == ControlFlags.EFlagSelectedImage) { Painter.AddImage(SelectedImage); }
        }

        /// <summary>
        /// Maps only this instance to its id; any other element gives -1.
        /// </summary>
        internal sealed override int ToID(VisualElement elem)
        {
            return ((object)elem == this) ? ControlId : -1;
        }

        protected override void OnPelredexEventOverride(int elemId)
        {
            if (elemId == ControlId)
            {
                Pressed.Raise(this, new EventArgs());
            }
        }

        public int ControlId { get { return ElementID; } }

        /// <summary>
        /// Gets and sets a value indicating whether this <see cref="ImageButton"/> is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        [Obsolete("This property is not used")]
        public bool Enabled { get; set; }

        public event EventHandler<EventArgs> Pressed;
    }
}
