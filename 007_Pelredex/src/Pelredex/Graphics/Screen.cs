/*
 * Root element of the UI tree: it owns the painter, holds a single content element, loads layout
 * XML and images from assembly resources and either paints or serializes itself. One of the Init
 * overloads sets the sizing (explicit size, wrap content or the painter's physical size) and
 * clears any content before new content is assigned. Draw lays out and paints locally when the
 * painter's UIModel is 1; otherwise Externalize writes a section tree through the painter. Events
 * and control data from the painter are routed down to Content by element ID, and the element an
 * event names becomes the focus.
 */
using System;
using System.Collections.Generic;
using System.Monad;
using System.Reflection;
using System.Xml.Linq;
using System.Text;
using Pelredex.GraphicsModel;
using Pelredex.Subcore;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;

namespace Pelredex.Graphics {

    public sealed class Screen : FrameworkElement {
        /// <summary>
        /// Base font sizes in points for a 240 by 320 reference screen; the font size properties
        /// scale them by the physical screen size.
        /// </summary>
        private const double _standardSmallFontSize = 8;
        private const double _standardNormalFontSize = 11;
        private const double _standardLargeFontSize = 16;
        private const double _standardExtraLargeFontSize = 24;

        /// <summary>
        /// Bits of the control flags word that Externalize writes after the standard flags;
        /// EFlagColorScheme also adds one scheme byte after that word.
        /// </summary>
        [Flags]
        private enum ControlFlags {
            EFlagNone = 0,
            EFlagFocusedControlID = 0x100,
            EFlagColorScheme = 0x200,
            EFlagDeviceRotation = 0x400,
            EFlagBackground = 0x80,
            EFlagInputMode = 0x2000,
            EFlagKeys = 0x4000,
            EFlagNavigationMode = 0x8000
        }

        /// <summary>
        /// Layout XML keyed by trimmed resource name, filled by GrabResources and read by
        /// CreateElement.
        /// </summary>
        public readonly Dictionary<string, XElement> Resources =
            new Dictionary<string, XElement>();
        /// <summary>
        /// Decoded images keyed by trimmed resource name; the first resource loaded under a name
        /// wins.
        /// </summary>
        public readonly Dictionary<string, Image> Images = new Dictionary<string, Image>();

        private Screen.ControlFlags _controlFlags;
        private Brush _background = new SolidColorBrush(Colors.Transparent);
        private ColorScheme _colorScheme = Graphics.ColorScheme.None;
        private readonly IPainter _painter;

        /// <summary>
        /// A value of -1, set by the parameterless Init, means Width and Height fall back to the
        /// painter's physical size; 0 means the side wraps its content.
        /// </summary>
        private double _width, _height;
        private HorizontalAlignment _hAlignment;
        private VerticalAlignment _vAlignment;
        private StandardFlags _standardFlags;
        private Thickness _padding;
        private bool _controlMode;
        /// <summary>
        /// The currently focused element; only the Focus setter changes it, so it stays null until
        /// a non-null element is assigned.
        /// </summary>
        VisualElement _focus;

        VisualElement _content;

        /// <summary>
        /// Вызывается VisualElement.Load(this, Resources[name])
        /// </summary>
        public VisualElement CreateElement(string name)
        {
            // Unknown names return null instead of throwing, so callers must check the result.
            if (!this.Resources.ContainsKey(name))
                return null;

            return VisualElement.Load(this, this.Resources[name]);
        }
        public Image GetImage(string name)
        {
            if (!Images.ContainsKey(name))
                return null;
            return Images[name];
        }
        /// <summary>
        /// Drops everything up to the first dot and an optional trailing ".ubiqml". For example,
        /// "App.Views.Main.ubiqml" gives "Views.Main" and "App.Logo.png" gives "Logo.png", because
        /// only the ubiqml suffix is removed.
        /// </summary>
        private static string TrimResourceName(string name)
        {
            return Regex.Match(name, ".+?\\.(.*?)(\\.ubiqml)?$").Groups[1].Value;
        }
        /// <summary>
        /// Scans every manifest resource of the assembly. ubiqml files go to Resources as parsed
        /// XML, and jpg and png files go to Images as bitmaps tagged with their encoding.
        /// </summary>
        public void GrabResources(Assembly assembly)
        {
            string shortName;

            foreach (string resource in assembly.GetManifestResourceNames())
            {
                if (resource.EndsWith(".ubiqml"))
                    this.StoreXElement(assembly, resource);

                // Computed for every resource, but used only by the image branches below.
                shortName = TrimResourceName(resource);

                if (resource.EndsWith(".jpg"))
                {
                    Stream stream = assembly.GetManifestResourceStream(resource);
                    // A missing stream or a name already in Images is skipped silently, so
                    // duplicate image names keep the first one.
                    if (stream != null && !Images.ContainsKey(shortName))
                        this.Images.Add(shortName, new Image(new System.Drawing.Bitmap(stream), EncodingFormat.EFormatJpeg));
                }
                if (resource.EndsWith(".png"))
                {
                    Stream stream = assembly.GetManifestResourceStream(resource);
                    if (stream != null && !Images.ContainsKey(shortName))
                        this.Images.Add(shortName, new Image(new System.Drawing.Bitmap(stream), EncodingFormat.EFormatPng));
                }
            }
        }
        /// <summary>
        /// Loads the resource as XML and keeps its root element only when that root is named
        /// Screen; otherwise null is stored under the name.
        /// </summary>
        private void StoreXElement(Assembly assembly, string name)
        {
            Stream stream = assembly.GetManifestResourceStream(name);
            XElement element = XDocument.Load(stream).Element("Screen");
            // Dictionary.Add throws ArgumentException when two ubiqml resources trim to the same
            // name.
            this.Resources.Add(TrimResourceName(name), element);
        }

        /// <summary>
        /// The screen has no parent of its own, so attachment changes are only forwarded to the
        /// content.
        /// </summary>
        internal override void UpdateParent(bool attached)
        {
            if (Content != null)
                Content.UpdateParent(attached);
        }
        /// <summary>
        /// EFlagSize alone is not enough for FixedSize: the width must also be non-zero. For
        /// example, Init(0, 200) sets EFlagSize for the height and EFlagWrapContentH, so this
        /// returns WrapContent.
        /// </summary>
        internal PelredexSizeComputing HorizontalSizingType
        {
            get
            {
                if ((_standardFlags & StandardFlags.EFlagSize) == StandardFlags.EFlagSize && Width != 0)
                    return PelredexSizeComputing.FixedSize;
                if ((_standardFlags & StandardFlags.EFlagWrapContentH) == StandardFlags.EFlagWrapContentH)
                    return PelredexSizeComputing.WrapContent;
                return PelredexSizeComputing.FillParent;
            }
        }
        internal PelredexSizeComputing VerticalSizingType
        {
            get
            {
                if ((_standardFlags & StandardFlags.EFlagSize) == StandardFlags.EFlagSize && Height != 0)
                    return PelredexSizeComputing.FixedSize;
                if ((_standardFlags & StandardFlags.EFlagWrapContentV) == StandardFlags.EFlagWrapContentV)
                    return PelredexSizeComputing.WrapContent;
                return PelredexSizeComputing.FillParent;
            }
        }
        /// <summary>
        /// The getter reports only the horizontal wrap bit, while the setter also touches the
        /// vertical bit.
        /// </summary>
        public bool WrapContent
        {
            get
            {
                return (_standardFlags & StandardFlags.EFlagWrapContentH) == StandardFlags.EFlagWrapContentH;
            }
            set
            {
                // Turning wrap on affects only the sides whose size is 0, so a fixed side stays
                // fixed; turning it off clears both wrap bits.
                if (value)
                {
                    if (Width == 0)
                        _standardFlags |= StandardFlags.EFlagWrapContentH;
                    if (Height == 0)
                        _standardFlags |= StandardFlags.EFlagWrapContentV;
                }
                else
                    _standardFlags &= ~(StandardFlags.EFlagWrapContentV | StandardFlags.EFlagWrapContentH);
                SetRedraw(RedrawStrategy.Full);
            }
        }

        public Brush Background
        {
            get { return this._background; }
            set
            {
                // The redraw request is made before the new brush is stored.
                this.SetRedraw(RedrawStrategy.This);
                this._background = value;

                // A null brush clears EFlagBackground, so Draw skips the fill and Externalize
                // omits the brush.
                if (value != null)
                    this._standardFlags |= StandardFlags.EFlagBackground;
                else
                    this._standardFlags &= ~StandardFlags.EFlagBackground;
            }
        }

        internal override IPainter GetPainterOverride()
        {
            return this._painter;
        }
      
        protected override int GetUIModelOverride()
        {
            return this._painter.UIModel;
        }

        /// <summary>
        /// The screen is the root of the tree and sits at the origin, so its absolute and relative
        /// positions are both Point.Empty.
        /// </summary>
        internal override Point AbsolutePosition
        {
            get { return RelativePosition; }
        }
        public override Point RelativePosition
        {
            get { return Point.Empty; }
        }

        #region ExternalPropertyies
        public int UIModel
        {
            get { return this._painter.UIModel; }
        }
        /// <summary>
        /// Returns the stored height unless it is -1, in which case the painter's physical height
        /// is used; 0 (wrap content) is returned as is.
        /// </summary>
        public double Height
        {
            get { return this._height == -1 ? this._painter.PhysicalHeight : this._height; }
        }
        public double Width
        {
            get { return this._width == -1 ? this._painter.PhysicalWidth : this._width; }
        }
        public double PhysicalHeight
        {
            get { return this._painter.PhysicalHeight; }
        }
        public double PhysicalWidth
        {
            get { return this._painter.PhysicalWidth; }
        }
        /// <summary>
        /// True when either physical side is under 190.
        /// </summary>
        public bool IsSmall
        {
            get{ return this.PhysicalHeight < 190 || this.PhysicalWidth < 190; }
        }

        /// <summary>
        /// Uses the shorter side as width when the screen is portrait, or three quarters of the
        /// height when it is landscape, then averages the two sides against 240 and 320 and applies
        /// a floor. For example, at 240x320 the factor is (1 + 1) / 2 = 1, giving 8. At 320x240 the
        /// width becomes 180 and the factor is (0.75 + 0.75) / 2 = 0.75, giving 6.
        /// </summary>
        public double SmallFontSize
        {
            get
            {
                double width = PhysicalWidth < PhysicalHeight ? PhysicalWidth : PhysicalHeight * 3 / 4;
                double result = Math.Max(_standardSmallFontSize
                    * (Math.Min(PhysicalHeight, width) / 240 + Math.Max(PhysicalHeight, width) / 320) / 2, 6);
                return result;
            }
        }
        /// <summary>
        /// Same scaling as SmallFontSize with a floor of 8: at 320x240 this gives max(11 * 0.75, 8)
        /// = 8.25.
        /// </summary>
        public double NormalFontSize
        {
            get
            {
                double width = PhysicalWidth < PhysicalHeight ? PhysicalWidth : PhysicalHeight * 3 / 4;
                double result = Math.Max(_standardNormalFontSize
                    * (Math.Min(PhysicalHeight, width) / 240 + Math.Max(PhysicalHeight, width) / 320) / 2, 8);
                return result;
            }
        }
        /// <summary>
        /// Same scaling with a floor of 9: at 320x240, 16 * 0.75 = 12.
        /// </summary>
        public double LargeFontSize
        {
            get
            {
                double width = PhysicalWidth < PhysicalHeight ? PhysicalWidth : PhysicalHeight * 3 / 4;
                double result = Math.Max(_standardLargeFontSize
                    * (Math.Min(PhysicalHeight, width) / 240 + Math.Max(PhysicalHeight, width) / 320) / 2, 9);
                return result;
            }
        }
        /// <summary>
        /// Same scaling as the other sizes, but with no minimum applied.
        /// </summary>
        public double ExtraLargeFontSize
        {
            get
            {
                double width = PhysicalWidth < PhysicalHeight ? PhysicalWidth : PhysicalHeight * 3 / 4;
                double result = _standardExtraLargeFontSize
                    * (Math.Min(PhysicalHeight, width) / 240 + Math.Max(PhysicalHeight, width) / 320) / 2;
                return result;
            }
        }

        public bool ControlMode
        {
            get { return this._controlMode; }
            set { this._controlMode = value; }
        }

        [Obsolete("Do not use virtual keyboard. In future releases it will be disabled.")]
        public bool KeyboardMenu
        {
            get { return (this._controlFlags & Screen.ControlFlags.EFlagKeys) == Screen.ControlFlags.EFlagKeys; }
            set
            {
                if (value)
                    this._controlFlags |= Screen.ControlFlags.EFlagKeys;
                else
                    this._controlFlags &= ~Screen.ControlFlags.EFlagKeys;
            }
        }

        /// <summary>
        /// Until a scheme is assigned, the painter's UIColorScheme is returned. Assigning sets
        /// EFlagColorScheme for good, and only Init clears it again by resetting the control flags.
        /// </summary>
        public ColorScheme ColorScheme
        {
            get
            {
                return ((this._controlFlags & Screen.ControlFlags.EFlagColorScheme) == Screen.ControlFlags.EFlagColorScheme) ? this._colorScheme : Painter.UIColorScheme;
            }
            set
            {
                this._controlFlags |= Screen.ControlFlags.EFlagColorScheme;
                this._colorScheme = value;
            }
        }

        public VisualElement Focus
        {
            get { return _focus; }
            // A null value is ignored and leaves the current focus in place; otherwise the old
            // element's IsFocused is cleared before the new one is marked.
            set
            {
                if (value.IsNotNull())
                {
                    if (_focus != null)
                        this._focus.IsFocused = false;
                    this._focus = value;
                    value.IsFocused = true;
                }
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Registers itself as the painter's screen. Width and height start at 0 with no flags set,
        /// so one of the Init overloads is expected before use.
        /// </summary>
        internal Screen(IPainter painter)
        {
            this._model = new ContainerModel();

            _painter = painter;
            this._painter.Screen = this;

            this._width = 0;
            this._height = 0;
            this._hAlignment = HorizontalAlignment.Left;
            this._vAlignment = VerticalAlignment.Top;
            this._standardFlags = StandardFlags.EFlagNone;

            this._controlFlags = Screen.ControlFlags.EFlagNone;
        }

        /// <summary>
        /// Sizes the screen to the painter's physical dimensions through the -1 sentinel. Unlike
        /// the other overloads, it replaces the standard flags outright, so the background bit kept
        /// by Clear is not carried over.
        /// </summary>
        public void Init()
        {
            this.Clear();
            this._width = -1;
            this._height = -1;
            this._standardFlags = StandardFlags.EFlagSize;

            this._controlFlags = Screen.ControlFlags.EFlagNone;
        }
        /// <summary>
        /// Each side that is 0 wraps its content and any non-zero side sets EFlagSize. These bits
        /// are ORed onto the background bit that Clear kept. Control flags are reset, which drops a
        /// color scheme set earlier.
        /// </summary>
        public void Init(double width, double height)
        {
            Clear();
            this._width = width;
            this._height = height;
            if (width == 0)
                this._standardFlags |= StandardFlags.EFlagWrapContentH;
            else
                this._standardFlags |= StandardFlags.EFlagSize;
            if (height == 0)
                this._standardFlags |= StandardFlags.EFlagWrapContentV;
            else
                this._standardFlags |= StandardFlags.EFlagSize;

            this._controlFlags = Screen.ControlFlags.EFlagNone;
        }
        /// <summary>
        /// Like the two-size overload, but it also stores both alignments and sets their flags, so
        /// Externalize writes the two alignment bytes.
        /// </summary>
        public void Init(double width, double height, HorizontalAlignment hAlignment, VerticalAlignment vAlignment)
        {
            Clear();
            this._width = width;
            this._height = height;
            this._hAlignment = hAlignment;
            this._vAlignment = vAlignment;
            if (width == 0)
                this._standardFlags |= StandardFlags.EFlagWrapContentH;
            else
                this._standardFlags |= StandardFlags.EFlagSize;
            if (height == 0)
                this._standardFlags |= StandardFlags.EFlagWrapContentV;
            else
                this._standardFlags |= StandardFlags.EFlagSize;
            this._standardFlags |= StandardFlags.EFlagHAlignment | StandardFlags.EFlagVAlignment;
            this._controlFlags = Screen.ControlFlags.EFlagNone;
        }
        #endregion

        /// <summary>
        /// Each side is resolved to absolute units against the painter's physical size and stored
        /// on the layout model; the original Thickness is kept for the getter.
        /// </summary>
        public Thickness Padding
        {
            get { return this._padding; }
            set
            {
                this._padding = value;
                PelredexSize scrollSize = new PelredexSize(this._painter.PhysicalWidth, this._painter.PhysicalHeight);
                this._model.Padding = new PelredexThickness(value.Left.GetAbsolute(scrollSize),
                    value.Top.GetAbsolute(scrollSize), value.Right.GetAbsolute(scrollSize), value.Bottom.GetAbsolute(scrollSize));
            }
        }
        /// <summary>
        /// An element already parented elsewhere is rejected; assigning the current content again
        /// is allowed. The previous content is detached before the new one is attached.
        /// </summary>
        public VisualElement Content
        {
            get { return this._content; }
            set
            {
                if (value != null && value.Parent != null && value.Parent != this)
                {
                    throw new InvalidOperationException("Every UIElement should have the only visual parent");
                }
                if (this._content != null)
                    this._content.Parent = null;

                // In UIModel 1, Clear also reduces the standard flags to the background bit, so
                // both sizing types read FillParent below and the new content is not switched to
                // wrap content.
                if (this._painter.UIModel == 1)
                    this.Clear();
                this._content = value;
                if (value != null)
                {
                    value.Parent = this;
                    // A screen that wraps its content on either side forces the content to wrap as
                    // well; the model's content is kept in step with the element's.
                    if (HorizontalSizingType == PelredexSizeComputing.WrapContent || VerticalSizingType == PelredexSizeComputing.WrapContent)
                        value.WrapContent = true;
                    (this._model as ContainerModel).Content = value._model;
                }
                else
                    (this._model as ContainerModel).Content = null;

                RequestRedraw();
            }
        }

        #region internal
        /// <summary>
        /// Detaches the content and keeps only the background bit of the standard flags, so sizing,
        /// alignment and padding bits must be set again by the caller.
        /// </summary>
        private void Clear()
        {
            if (this._content != null)
                this._content.Parent = null;
            this._content = null;
            (this._model as ContainerModel).Content = null;
            this._standardFlags &= StandardFlags.EFlagBackground;
            RequestRedraw();
        }

        /// <summary>
        /// Writes one screen section: -1 and the standard flags word come first. Padding, size,
        /// alignments and background follow, each only when its flag is set and always in that
        /// order. Then come the control flags word, the color scheme byte when it is flagged, and
        /// finally the content one section level down.
        /// </summary>
        internal override void Externalize()
        {
            this.Painter.StartExternalize();
            this.Painter.NewSection(null, SectionCodes.KCmdScreen);
            this.Painter.Add16(-1);
            this.Painter.Add16((int)this._standardFlags);
            if ((this._standardFlags & StandardFlags.EFlagPadding) == StandardFlags.EFlagPadding)
            {
                this.Painter.Add16((int)(double)this.Padding.Left);
                this.Painter.Add16((int)(double)this.Padding.Top);
                this.Painter.Add16((int)(double)this.Padding.Right);
                this.Painter.Add16((int)(double)this.Padding.Bottom);
            }
            if ((this._standardFlags & StandardFlags.EFlagSize) == StandardFlags.EFlagSize)
            {
                // When the width or height is -1, these write the painter's physical size.
                this.Painter.Add16((int)this.Width);
                this.Painter.Add16((int)this.Height);
            }
            if ((this._standardFlags & StandardFlags.EFlagHAlignment) == StandardFlags.EFlagHAlignment)
                this.Painter.Add8((int)this._hAlignment);
            if ((this._standardFlags & StandardFlags.EFlagVAlignment) == StandardFlags.EFlagVAlignment)
                this.Painter.Add8((int)this._vAlignment);
            if ((this._standardFlags & StandardFlags.EFlagBackground) == StandardFlags.EFlagBackground)
                this.Painter.AddBrush(this.Background);

            this.Painter.Add16((int)this._controlFlags);
            if ((this._controlFlags & Screen.ControlFlags.EFlagColorScheme) == Screen.ControlFlags.EFlagColorScheme)
                this.Painter.Add8((int)this._colorScheme);

            if (this.Content != null)
            {
                Painter.SectionDown();
                this.Content.Externalize();
            }
            Painter.FinishExternalize();
        }
        /// <summary>
        /// In UIModel 1, the model is fixed to the screen size, measured, arranged and painted
        /// here: first the background when flagged, then the content, and then the blocks are sent.
        /// Any other model serializes the tree with Externalize instead.
        /// </summary>
        internal void Draw()
        {
            if (this.UIModel == 1)
            {
                _model.Size = new PelredexSize(Width, Height);
                _model.VerticalSizeComputing = PelredexSizeComputing.FixedSize;
                _model.HorizontalSizeComputing = PelredexSizeComputing.FixedSize;
                _model.Measure(new PelredexSize(Width, Height));
                _model.Arrange();
                Painter.InitScreen();

                if (_standardFlags.HasFlag(StandardFlags.EFlagBackground))
                    Painter.FillBackground(Background, 0, 0, Width, Height);
                if (Content != null)
                    Content.Draw(Painter);

                (Painter as BasicPainter).SendBlocks(0, 0, 1, 1);
                return;
            }
            this.Externalize();
        }

        #region main event handling
        /// <summary>
        /// The content handles the event first. Then focus moves to the element with that ID; if
        /// FromID finds none, the Focus setter ignores the null and the old focus stays.
        /// </summary>
        internal override void OnPelredexEvent(int elemId)
        {
            this.Content.OnPelredexEvent(elemId);
            Focus = Content.FromID(elemId);
        }
        /// <summary>
        /// Full redraw is requested in every model, but only UIModel 1 relays out the content and
        /// repaints right away.
        /// </summary>
        internal override void OnScreenResizeEvent()
        {
            SetRedraw(RedrawStrategy.Full);
            if (this.Painter.UIModel == 1)
            {
                this.Content.OnScreenResizeEvent();
                this.Draw();	
            }	
        }

        /// <summary>
        /// Reads a 4-byte header that is skipped, a 16-bit record count, and then per record a
        /// 16-bit element ID and a value whose size depends on the element type. For example, with
        /// offset 10 and length 20 the count is read at 14 and the first ID at 16, and no read may
        /// pass 30.
        /// </summary>
        internal void ProcessControlData(byte[] data, int offset, int length) 
        {
            if (Content == null)
                return;
            int end = offset + length;
            offset += 4;
            int count = PelredexParser.Get16(data, offset, end);
            offset += 2;
            // An unknown ID or an element type with no case here stops processing, and the
            // remaining records are dropped.
            for (int i = 0; i < count; i++)
            {
                int id = PelredexParser.Get16(data, offset, end);
                offset += 2;

                UIElement element = Content.GetElement(id);
                if (element == null)
                    return;

                if (element is Input)
                {
                    string text = PelredexParser.GetString(data, offset, end);
                    if (text == null)
                    {
                        Trace.LogWrite("Text in process control data is null");
                        return;
                    }
                    // Advances past a 2-byte length plus two bytes per character, so "abc" takes 8
                    // bytes.
                    offset += 2 + text.Length * 2;
                    ((Input)element).Text = text; 
                }
                else if (element is ListBox)
                {
                    ((ListBox)element).Focus = PelredexParser.Get16(data, offset, end);
                    offset += 2;
                }
                else if (element is DropBox)
                {
                    ((DropBox)element).Index = PelredexParser.Get16(data, offset, end);
                    offset += 2;
                }
                else if (element is CheckBox)
                {
                    ((CheckBox)element).Value = PelredexParser.Get8(data, offset, end) == 1;
                    // A CheckBox value is one byte, and only 1 means checked.
                    offset++;
                }
                else if (element is Queue)
                {
                    // A Queue record carries two bytes that are skipped without being applied.
                    offset += 2;
                }
                else
                    return;
            }
        }
        #endregion
        #endregion
    }
}
