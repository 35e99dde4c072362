/*
 * Paints a screen into two off-screen bitmaps and a list of controls, then encodes them into
 * binary messages that are sent through the application API. InitScreen sizes the image and text
 * layers and resets the drawing flags. The drawing calls route each shape to one layer: gradient
 * and photo-image brushes go to the image layer, everything else goes to the text layer, and each
 * call marks the layer it touched. SendBlocks or FinishExternalize then writes the message
 * sections and sends the message. Images are referenced by ID inside sections, and an ID-keyed
 * cache decides which image payloads go into the trailing images section.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using Pelredex;
using Pelredex.Graphics;
using Pelredex.GraphicsModel;
using Pelredex.Subcore;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Holds one message under construction at a time in _currentMessage. A build must begin with
    /// SendBlocks, StartExternalize or StartFuncCall and end with FinishExternalize, which sends
    /// the message and nulls it.
    /// </summary>
    class BasicPainter : AbstractPainter
    {
        ApplicationApi _api = null;
        /// <summary>
        /// Message being built; null outside a start/finish pair, so section and Add calls made
        /// then would dereference null.
        /// </summary>
        PelredexBinaryMessage _currentMessage = null;

        Dictionary<int, Pelredex.Graphics.Image> _imageCache = new Dictionary<int, Pelredex.Graphics.Image>();
        HashSet<int> _cmdImages = new HashSet<int>();

        /// <summary>
        /// This pair, not the underscore-prefixed pair above, is what the image cache methods and
        /// FinishExternalize read and write. imageCache maps image ID to image, and cmdImages holds
        /// the IDs referenced by the current message.
        /// </summary>
        Dictionary<int, Pelredex.Graphics.Image> imageCache = new Dictionary<int, Pelredex.Graphics.Image>();
        HashSet<int> cmdImages = new HashSet<int>();

        /// <summary>
        /// Two bitmaps of equal size: _imageLayer is sent as JPEG fragments, _textLayer as
        /// indexed-colour PNG fragments. _controlLayer collects controls that are serialised as
        /// sections, not pixels.
        /// </summary>
        Bitmap _imageLayer = null;
        Bitmap _textLayer = null;
        List<UIElement> _controlLayer = null;

        System.Drawing.Graphics _imageGraphics = null;
        System.Drawing.Graphics _textGraphics = null;

        double _width = 0;
        double _height = 0;
        HorizontalAlignment _hAlignment = 0;
        VerticalAlignment _vAlignment = 0;

        /// <summary>
        /// Set by any drawing call that touched the matching layer and cleared by InitScreen, so
        /// SendBlocks can skip a fragment section for a layer nothing was drawn on.
        /// </summary>
        bool _imageFlag = false;
        bool _textFlag = false;

        uint _appId;

        public BasicPainter(ApplicationApi api, uint appId)
        {
            _api = api;
            _appId = appId;

            // Starts false; the painter itself never sets it afterwards.
            InvalidateFlag = false;
        }

        /// <summary>
        /// Physical size comes from the API's device info on every read. The control serialisers
        /// also use it as the reference size when they convert relative lengths to absolute ones.
        /// </summary>
        public override double PhysicalWidth { get { return _api.Info.ScreenSize.Width; } }

        public override double PhysicalHeight { get { return _api.Info.ScreenSize.Height; } }

        public override int UIModel { get { return (int)_api.Info.UIModel; } }

        public override ColorScheme UIColorScheme { get { return (ColorScheme)_api.Info.UIColorScheme; } }

        public override bool InvalidateFlag { get; set; }

        public override void LogWrite(string text)
        {
            Trace.LogWrite(text);
        }

        /// <summary>
        /// Uses the whole physical screen with centred alignment; both shorter overloads end up in
        /// the four-argument form.
        /// </summary>
        public override void InitScreen()
        {
            InitScreen(PhysicalWidth, PhysicalHeight);
        }

        public override void InitScreen(double width, double height)
        {
            InitScreen(width, height, HorizontalAlignment.Center, VerticalAlignment.Center);
        }

        public override void InitScreen(double width, double height, HorizontalAlignment hAlignment, VerticalAlignment vAlignment)
        {
            // Previous layers and their Graphics objects are disposed before replacement, so
            // repeated calls do not keep old GDI bitmaps alive.
            if (_imageLayer != null)
            {
                _imageLayer.Dispose();
                _imageLayer = null;
            }

            if (_textLayer != null)
            {
                _textLayer.Dispose();
                _textLayer = null;
            }

            if (_imageGraphics != null)
            {
                _imageGraphics.Dispose();
                _imageGraphics = null;
            }

            if (_textGraphics != null)
            {
                _textGraphics.Dispose();
                _textGraphics = null;
            }

            _width = width;
            _height = height;
            _hAlignment = hAlignment;
            _vAlignment = vAlignment;

            // Fractional sizes are truncated by the int cast, so a width of 800.7 gives an
            // 800-pixel layer.
            _imageLayer = new Bitmap((int)width, (int)height);
            _textLayer = new Bitmap((int)width, (int)height);
            // A fresh control list replaces the old one, so controls added before this call are
            // not sent.
            _controlLayer = new List<UIElement>();

            _imageGraphics = System.Drawing.Graphics.FromImage(_imageLayer);
            _textGraphics = System.Drawing.Graphics.FromImage(_textLayer);
            // Single-bit grid-fit rendering draws text without anti-aliasing, so glyph edges get
            // no blended intermediate colours on the text layer.
            _textGraphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;

            // The text layer is filled with lime green over its whole area before any drawing.
            _textGraphics.FillRectangle(Brushes.Lime, new RectangleF(0, 0, (float)width, (float)height));

            // Only the Light scheme paints the image layer white. In other schemes it keeps a new
            // Bitmap's default fully transparent pixels.
            if (_api.Info.UIColorScheme == PelredexUIColorScheme.Light)
            {
                _imageGraphics.FillRectangle(Brushes.White, new RectangleF(0, 0, (float)width, (float)height));
            }

            // Nothing is drawn yet, so neither fragment section will be emitted until a drawing
            // call sets a flag.
            _imageFlag = false;
            _textFlag = false;
        }

        /// <summary>
        /// Builds and sends a complete message in one call. It writes the header, new-picture,
        /// block, canvas-flags, fragment and control sections in that order, then hands off to
        /// FinishExternalize.
        /// </summary>
        public void SendBlocks(int x, int y, int width, int height)
        {
            _currentMessage = PelredexBinaryMessage.GetInstance(CommandCode.KCmdInternalize, 0, _appId);

            // The length is written as zero here. The 16 bits that StartExternalize writes as one
            // zero carry x and y as two bytes in this message.
            _currentMessage.Add24(0);                             // command length
            _currentMessage.Add8(0);                              // fill
            // The byte casts keep only the low 8 bits, so x = 300 is written as 44.
            _currentMessage.Add8((byte)x);                        // x
            _currentMessage.Add8((byte)y);                        // y
            // Descends one level so the sections that follow are nested under this header.
            _currentMessage.Down();                               // TLV

            SetNewPic();
            SetBlock();
            SetCanvasFlags();

            if (_imageFlag)
            {
                SetFragments(x, y, width, height);
            }

            if (_textFlag)
            {
                SetTextFragments(x, y, width, height);
            }

            SetControls(x, y, width, height);

            FinishExternalize();
        }

        private void SetNewPic()
        {
            // Both the new-picture and block sections describe the full layer size at origin (0,
            // 0), whatever region was passed to SendBlocks.
            _currentMessage.StartNewSection(CommandCode.KCmdNewPic);
            _currentMessage.Add16(0);                                     // x
            _currentMessage.Add16(0);                                     // y
            _currentMessage.Add16((ushort)_width);                        // width
            _currentMessage.Add16((ushort)_height);                       // height
            _currentMessage.Add16(0);                                     // hOrigin
            _currentMessage.Add16(0);                                     // vOrigin
        }

        private void SetBlock()
        {
            _currentMessage.StartNewSection(CommandCode.KCmdBlock);
            _currentMessage.Add16(0);                                     // x
            _currentMessage.Add16(0);                                     // y
            _currentMessage.Add16((ushort)_width);                        // width
            _currentMessage.Add16((ushort)_height);                       // height
        }

        /// <summary>
        /// Writes flags 1 when nothing has focus and 2 when something does. Only in the focused
        /// case does it append border colour 3 and the focused element's ID, so the section length
        /// depends on focus.
        /// </summary>
        private void SetCanvasFlags()
        {
            _currentMessage.StartNewSection(CommandCode.KCmdCanvasFlags);
            _currentMessage.Add16((_screen.Focus == null) ? (ushort)1 : (ushort)2);       // flags
            _currentMessage.Add8((byte)2);                                                // border size
            _currentMessage.Add8((byte)1);                                                // fill color
            if (_screen.Focus != null)
            {
                _currentMessage.Add8((byte)3);                                            // border color
                _currentMessage.Add16((ushort)_screen.Focus.ElementID);
            }
        }

        /// <summary>
        /// Writes width * height fragments, looping columns i outermost and rows j inside. Each
        /// fragment's offset is (i * layer width, j * layer height), and each fragment is the full
        /// layer size. For x = 0, y = 0, width = 1, height = 1, one fragment covering the whole
        /// layer at (0, 0) is written.
        /// </summary>
        private void SetFragments(int x, int y, int width, int height)
        {
            int w = (int)_width;
            int h = (int)_height;
            int hOffset = 0;
            int vOffset = 0;

            _currentMessage.StartNewSection(CommandCode.KCmdFragments);
            // The count is cast to 16 bits, so it wraps above 65535 fragments.
            _currentMessage.Add16((ushort)(width * height)); // amount

            for (int i = x; i < x + width; i++)
            {
                for (int j = y; j < y + height; j++)
                {
                    hOffset = i * w;
                    vOffset = j * h;

                    _currentMessage.Add16((ushort)hOffset);
                    _currentMessage.Add16((ushort)vOffset);
                    _currentMessage.Add16((ushort)w);
                    _currentMessage.Add16((ushort)h);

                    // Clone copies the pixel region in the layer's own pixel format, and AddImage
                    // encodes it as JPEG at the painter's Quality.
                    Bitmap bm = _imageLayer.Clone(new System.Drawing.Rectangle(hOffset, vOffset, w, h), _imageLayer.PixelFormat);
                    _currentMessage.AddImage(bm, EncodingFormat.EFormatJpeg, Quality);
                }
            }
        }

        private void SetTextFragments(int x, int y, int width, int height)
        {
            int w = (int)_width;
            int h = (int)_height;
            int hOffset = 0;
            int vOffset = 0;
            // Quality above 50 keeps 256 palette entries (8bpp); 50 or below drops to 16 (4bpp).
            // For example, Quality 50 gives 4bpp.
            PixelFormat pxFormat = Quality > 50 ? PixelFormat.Format8bppIndexed : PixelFormat.Format4bppIndexed;

            _currentMessage.StartNewSection(CommandCode.KCmdTextFragments);
            _currentMessage.Add16((ushort)(width * height)); // amount

            for (int i = x; i < x + width; i++)
            {
                for (int j = y; j < y + height; j++)
                {
                    hOffset = i * w;
                    vOffset = j * h;

                    _currentMessage.Add16((ushort)hOffset);
                    _currentMessage.Add16((ushort)vOffset);
                    _currentMessage.Add16((ushort)w);
                    _currentMessage.Add16((ushort)h);

                    // Unlike the image layer, the clone converts to the indexed format before PNG
                    // encoding.
                    Bitmap bm = _textLayer.Clone(new System.Drawing.Rectangle(hOffset, vOffset, w, h), pxFormat);
                    _currentMessage.AddImage(bm, EncodingFormat.EFormatPng, Quality);
                }
            }
        }

        /// <summary>
        /// Always opens a controls section. Only when controls exist does it add a child-controls
        /// level with a count and one section per control.
        /// </summary>
        private void SetControls(int x, int y, int width, int height)
        {
            _currentMessage.StartNewSection(CommandCode.KCmdControls);

            if (_controlLayer.Count > 0)
            {
                _currentMessage.Down(CommandCode.KCmdChildCtrls);
                // The count is the whole list length. An element matching none of the type tests
                // below adds nothing to the message.
                _currentMessage.Add16((ushort)_controlLayer.Count); // amount
                _currentMessage.Down();

                foreach (UIElement control in _controlLayer)
                {
                    // Each element is written by the first type test it passes, so the order of
                    // these tests decides which serialiser handles it.
                    if (control is Button)
                    {
                        ExternalizeButton((Button)control);
                    }
                    else if (control is SelectableArea)
                    {
                        ExternalizeSelectable((SelectableArea)control);
                    }
                    else if (control is Input)
                    {
                        ExternalizeInput((Input)control);
                    }
                    else if (control is ListBox)
                    {
                        ExternalizeListBox((ListBox)control);
                    }
                    else if (control is DropBox)
                    {
                        ExternalizeDropBox((DropBox)control);
                    }
                    else if (control is CheckBox)
                    {
                        ExternalizeCheckBox((CheckBox)control);
                    }
                    else if (control is ImageButton)
                    {
                        ExternalizeImageButton((ImageButton)control);
                    }
                }

                _currentMessage.Up();
            }
        }

        /// <summary>
        /// Field order is element header, flags, optional foreground brush, alignment and family,
        /// then font size, optional style, then text. The reader must follow the same order.
        /// </summary>
        private void ExternalizeButton(Button button)
        {
            // Section Begin
            _currentMessage.StartNewSection(CommandCode.KCmdButton);
            ExternalizeUIElement(button);

            _currentMessage.Add16((ushort)button.Flags);
            if (button.Flags.HasFlag(Button.ControlFlags.EFlagForegroundColor))
            {
                AddBrush(button.Foreground);
            }
            if (button.Flags.HasFlag(Button.ControlFlags.EFlagTextAlignment))
            {
                _currentMessage.Add8((byte)button.TextAlignment);
            }
            if (button.Flags.HasFlag(Button.ControlFlags.EFlagFontFamily))
            {
                _currentMessage.Add8((byte)button.Font.Family); // font family
            }
            // Font size is always written, whatever the flags. GetAbsolute resolves it against the
            // physical screen and the byte cast keeps only the low 8 bits.
            _currentMessage.Add8((byte)button.Font.Size.GetAbsolute(new PelredexSize(PhysicalWidth, PhysicalHeight))); // font size
            if (button.Flags.HasFlag(Button.ControlFlags.EFlagFontStyle))
            {
                _currentMessage.Add8((byte)button.Font.Style); // font style
            }
            _currentMessage.AddString(button.Text);
        }

        private void ExternalizeSelectable(SelectableArea selectable)
        {
            // Section Begin
            _currentMessage.StartNewSection(CommandCode.KCmdSelectable);
            ExternalizeUIElement(selectable);

            // A selectable area carries only the common element header and a zero extended-flags
            // word.
            _currentMessage.Add16((ushort)0);              // extended flags
        }

        /// <summary>
        /// Mirrors ExternalizeButton's layout, adding an optional input-mode byte and a string
        /// chosen by the flags.
        /// </summary>
        private void ExternalizeInput(Input input)
        {
            _currentMessage.StartNewSection(CommandCode.KCmdTextField);
            ExternalizeUIElement(input);

            _currentMessage.Add16((ushort)input.Flags);         // flags
            if (input.Flags.HasFlag(Input.ControlFlags.EFlagForegroundColor))
            {
                AddBrush(input.Foreground);
            }
            if (input.Flags.HasFlag(Input.ControlFlags.EFlagTextAlignment))
            {
                _currentMessage.Add8((byte)input.TextAlignment); // text alignment
            }
            if (input.Flags.HasFlag(Input.ControlFlags.EFlagFontFamily))
            {
                _currentMessage.Add8((byte)input.Font.Family);  // font family
            }
            _currentMessage.Add8((byte)input.Font.Size.GetAbsolute(new PelredexSize(PhysicalWidth, PhysicalHeight))); // font size
            if (input.Flags.HasFlag(Input.ControlFlags.EFlagFontStyle))
            {
                _currentMessage.Add8((byte)input.Font.Style);   // font style
            }
            if (input.Flags.HasFlag(Input.ControlFlags.EFlagInputMode))
            {
                _currentMessage.Add8((byte)input.InputMode);    //input mode
            }
            // Text wins over prompt when both flags are set. With neither flag set, no string is
            // written.
            if (input.Flags.HasFlag(Input.ControlFlags.EFlagText))
            {
                _currentMessage.AddString(input.Text); // string
            }
            else if (input.Flags.HasFlag(Input.ControlFlags.EFlagPrompt))
            {
                _currentMessage.AddString(input.Prompt); // string
            }
        }

        /// <summary>
        /// Optional layout fields are followed by a nested level holding the children. Each child
        /// writes itself through its own Externalize call while the level is open.
        /// </summary>
        private void ExternalizeListBox(ListBox listBox)
        {
            _currentMessage.StartNewSection(CommandCode.KCmdList);
            ExternalizeUIElement(listBox);

            _currentMessage.Add16((ushort)listBox.Flags);           // flags
            if (listBox.Flags.HasFlag(ListBox.ControlFlags.EFlagOrientation))
            {
                _currentMessage.Add8((byte)listBox.Orientation);        // orientation
            }
            if (listBox.Flags.HasFlag(ListBox.ControlFlags.EFlagScrollDirection))
            {
                _currentMessage.Add8((byte)listBox.ScrollDirection);    // scroll direction
            }
            if (listBox.Flags.HasFlag(ListBox.ControlFlags.EFlagBufSize))
            {
                _currentMessage.Add16((ushort)listBox.BufSize);         // buffer size
            }
            if (listBox.Flags.HasFlag(ListBox.ControlFlags.EFlagInitialFocus))
            {
                _currentMessage.Add16((ushort)listBox.Focus);           // initial focus
            }
            // Down and Up bracket the children so their sections nest inside the list section.
            _currentMessage.Down();
            foreach (VisualElement ve in listBox.Children)
            {
                ve.Externalize();
            }
            _currentMessage.Up();
        }

        private void ExternalizeDropBox(DropBox dropBox)
        {
            _currentMessage.StartNewSection(CommandCode.KCmdDropBox);
            ExternalizeUIElement(dropBox);

            _currentMessage.Add16((ushort)dropBox.Flags);       // flags
            if (dropBox.Flags.HasFlag(DropBox.ControlFlags.EFlagForegroundColor))
            {
                AddBrush(dropBox.Foreground);
            }
            if (dropBox.Flags.HasFlag(DropBox.ControlFlags.EFlagFontFamily))
            {
                _currentMessage.Add8((byte)dropBox.Font.Family);    // font family
            }
            // Font size is written unconditionally, as for buttons and inputs.
            _currentMessage.Add8((byte)dropBox.Font.Size.GetAbsolute(new PelredexSize(PhysicalWidth, PhysicalHeight))); // font size
            if (dropBox.Flags.HasFlag(DropBox.ControlFlags.EFlagFontStyle))
            {
                _currentMessage.Add8((byte)dropBox.Font.Style);     // font style
            }
            if (dropBox.Flags.HasFlag(DropBox.ControlFlags.EFlagInitialPosition))
            {
                _currentMessage.Add16((ushort)dropBox.Index);       // index
            }
            // The item count is always written, even when it is zero, followed by that many
            // strings.
            _currentMessage.Add16((ushort)dropBox.ItemList.Count);  // item list count

            foreach (string item in dropBox.ItemList)
            {
                _currentMessage.AddString(item);                    // item
            }
        }

        private void ExternalizeCheckBox(CheckBox checkBox)
        {
            _currentMessage.StartNewSection(CommandCode.KCmdCheckBox);
            ExternalizeUIElement(checkBox);

            _currentMessage.Add16((ushort)checkBox.Flags);           // flags
            if (checkBox.Flags.HasFlag(CheckBox.ControlFlags.EFlagForegroundColor))
            {
                AddBrush(checkBox.Foreground);
            }
            if (checkBox.Flags.HasFlag(CheckBox.ControlFlags.EFlagFontFamily))
            {
                _currentMessage.Add8((byte)checkBox.Font.Family);         // font family
            }
            // Unlike button, input and drop box, the check box writes its font size only when its
            // font-size flag is set.
            if (checkBox.Flags.HasFlag(CheckBox.ControlFlags.EFlagFontSize))
            {
                _currentMessage.Add8((byte)checkBox.Font.Size.GetAbsolute(new PelredexSize(PhysicalWidth, PhysicalHeight)));       // font size
            }
            if (checkBox.Flags.HasFlag(CheckBox.ControlFlags.EFlagFontStyle))
            {
                _currentMessage.Add8((byte)checkBox.Font.Style);          // font style
            }
            if (checkBox.Flags.HasFlag(CheckBox.ControlFlags.EFlagText))
            {
                _currentMessage.AddString(checkBox.Text); // string
            }
        }

        /// <summary>
        /// The normal image is always referenced and the selected image only with its flag. Both go
        /// through AddImage, so their pixel data is queued for the images section appended by
        /// FinishExternalize.
        /// </summary>
        private void ExternalizeImageButton(ImageButton button)
        {
            _currentMessage.StartNewSection(CommandCode.KCmdImageButton);
            ExternalizeUIElement(button);

            _currentMessage.Add16((ushort)button.Flags);             // flags

            AddImage(button.Image);

            if (button.Flags.HasFlag(ImageButton.ControlFlags.EFlagSelectedImage))
            {
                AddImage(button.SelectedImage);
            }
        }

        /// <summary>
        /// Writes the header that each control section starts with: ID, flags, optional padding,
        /// bounding box, optional background.
        /// </summary>
        private void ExternalizeUIElement(UIElement control)
        {
            PelredexSize sSize = new PelredexSize(PhysicalWidth, PhysicalHeight);

            _currentMessage.Add16((ushort)control.ElementID);

            // Only the padding and background bits are taken from the element. Origin and size are
            // always added, because the bounding box below is always written.
            StandardFlags flags = control.StandardFlags & (StandardFlags.EFlagPadding | StandardFlags.EFlagBackground);
            flags |= StandardFlags.EFlagOrigin | StandardFlags.EFlagSize;
            _currentMessage.Add16((ushort)flags);

            if ((flags & StandardFlags.EFlagPadding) == StandardFlags.EFlagPadding)
            {
                _currentMessage.Add16((ushort)control.Padding.Left.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Padding.Top.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Padding.Right.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Padding.Bottom.GetAbsolute(sSize));
            }

            // The box is widened to whole pixels: the start is floored and the end ceiled. For X =
            // 10.4 and width 20.3, x0 = 10, x1 = ceil(30.7) = 31, so width 21 is sent.
            ushort x0 = (ushort)Math.Floor(control.AbsolutePosition.X);
            ushort y0 = (ushort)Math.Floor(control.AbsolutePosition.Y);
            ushort x1 = (ushort)Math.Ceiling(control.AbsolutePosition.X + control._model.MeasuredSize.Width);
            ushort y1 = (ushort)Math.Ceiling(control.AbsolutePosition.Y + control._model.MeasuredSize.Height);

            _currentMessage.AddPoint(new Point(x0, y0));                // point
            _currentMessage.Add16((ushort)(x1 - x0));                   // width
            _currentMessage.Add16((ushort)(y1 - y0));                   // height

            if ((flags & StandardFlags.EFlagBackground) == StandardFlags.EFlagBackground)
            {
                AddBrush(control.Background);
            }
        }

        /// <summary>
        /// Always draws to the image layer, whatever the brush type, unlike FillRectangle.
        /// </summary>
        public override void FillBackground(Brush brush, Rect rect)
        {
            _imageGraphics.FillRectangle(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), MetricsHelper.ToGdi(rect));

            _imageFlag = true;
        }

        /// <summary>
        /// True for gradient brushes and for image brushes backed by a photo image. These go to the
        /// JPEG image layer; solid colours and other images go to the indexed PNG text layer.
        /// </summary>
        private bool IsHalfTone(Brush brush)
        {
            return (brush.Type == BrushType.Gradient || (brush.Type == BrushType.Image && ((ImageBrush)brush).Image.Type == ImageType.PhotoImage));
        }

        public override void FillRectangle(Brush brush, Rect rect)
        {
            if (IsHalfTone(brush))
            {
                _imageGraphics.FillRectangle(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), MetricsHelper.ToGdi(rect));
                _imageFlag = true;
            }
            else
            {
                _textGraphics.FillRectangle(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), MetricsHelper.ToGdi(rect));
                _textFlag = true;
            }
        }

        /// <summary>
        /// Strokes thinner than half a unit are dropped entirely: nothing is drawn and no layer
        /// flag is set.
        /// </summary>
        public override void DrawRectangle(Brush brush, double thickness, Rect rect)
        {
            if (thickness < 0.5)
            {
                return;
            }

            if (IsHalfTone(brush))
            {
                // The pen's brush is laid out over the rectangle itself, not over the stroke's
                // outer edge.
                _imageGraphics.DrawRectangle(new Pen(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), (float)thickness), (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
                _imageFlag = true;
            }
            else
            {
                _textGraphics.DrawRectangle(new Pen(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), (float)thickness), (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
                _textFlag = true;
            }
        }

        public override void FillEllipse(Brush brush, Rect rect)
        {
            if (IsHalfTone(brush))
            {
                _imageGraphics.FillEllipse(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), MetricsHelper.ToGdi(rect));
                _imageFlag = true;
            }
            else
            {
                _textGraphics.FillEllipse(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), MetricsHelper.ToGdi(rect));
                _textFlag = true;
            }
        }

        public override void DrawEllipse(Brush brush, double thickness, Rect rect)
        {
            if (thickness < 0.5)
            {
                return;
            }

            if (IsHalfTone(brush))
            {
                _imageGraphics.DrawEllipse(new Pen(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), (float)thickness), MetricsHelper.ToGdi(rect));
                _imageFlag = true;
            }
            else
            {
                _textGraphics.DrawEllipse(new Pen(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(rect)), (float)thickness), MetricsHelper.ToGdi(rect));
                _textFlag = true;
            }
        }

        /// <summary>
        /// The brush gets an empty rectangle here, since a point-anchored string has no layout box.
        /// </summary>
        public override void DrawString(string s, Pelredex.Graphics.Font font, Brush brush, Point point)
        {
            _textGraphics.DrawString(s, FontHelper.ToGdi(font, new PelredexSize(PhysicalWidth, PhysicalHeight)), DrawingHelper.ToGdi(brush, System.Drawing.RectangleF.Empty), MetricsHelper.ToGdi(point));
            _textFlag = true;
        }

        public override void DrawString(string s, Pelredex.Graphics.Font font, Brush brush, Rect layoutRectangle)
        {
            _textGraphics.DrawString(s, FontHelper.ToGdi(font, new PelredexSize(PhysicalWidth, PhysicalHeight)), DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(layoutRectangle)), MetricsHelper.ToGdi(layoutRectangle));
            _textFlag = true;
        }

        /// <summary>
        /// Draws into a box, trimming with an ellipsis and showing only whole lines. singleLine
        /// adds NoWrap. The text is always centred vertically.
        /// </summary>
        public override void DrawString(string s, Pelredex.Graphics.Font font, Brush brush, Rect layoutRectangle, TextAlignment align, bool singleLine)
        {
            StringFormat sf = new StringFormat();

            sf.Trimming = StringTrimming.EllipsisCharacter;
            sf.FormatFlags = StringFormatFlags.LineLimit;
            if (singleLine)
            {
                sf.FormatFlags |= StringFormatFlags.NoWrap;
            }

            // An alignment value outside these three leaves StringFormat's default Near alignment.
            switch (align)
            {
                case Pelredex.Graphics.TextAlignment.Left:
                    sf.Alignment = System.Drawing.StringAlignment.Near;
                    break;
                case Pelredex.Graphics.TextAlignment.Center:
                    sf.Alignment = System.Drawing.StringAlignment.Center;
                    break;
                case Pelredex.Graphics.TextAlignment.Right:
                    sf.Alignment = System.Drawing.StringAlignment.Far;
                    break;
            }
            sf.LineAlignment = System.Drawing.StringAlignment.Center;

            // Uses the font's own GetGdiFont, where the other DrawString overloads go through
            // FontHelper.ToGdi.
            _textGraphics.DrawString(s, font.GetGdiFont(new PelredexSize(PhysicalWidth, PhysicalHeight)), DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(layoutRectangle)), MetricsHelper.ToGdi(layoutRectangle), sf);
            _textFlag = true;
        }

        public override void DrawLine(Brush brush, double thickness, Point start, Point end)
        {
            if (thickness < 0.5)
            {
                return;
            }
            // Builds the line's bounding box widened by half the thickness on every side. Start
            // (10, 20), end (4, 8) and thickness 2 give origin (3, 7) and size (8, 14). That
            // widened box is the rectangle passed to the brush conversion.
            Point p = new Point(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y));
            Size s = new Size(Math.Max(start.X, end.X) - p.X, Math.Max(start.Y, end.Y) - p.Y);
            p = p - new Point(thickness / 2, thickness / 2);
            s = new Size(s.Width + thickness, s.Height + thickness);

            Rect r = new Rect(p, s);

            if (IsHalfTone(brush))
            {
                _imageGraphics.DrawLine(new Pen(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(r)), (float)thickness), MetricsHelper.ToGdi(start), MetricsHelper.ToGdi(end));
                _imageFlag = true;
            }
            else
            {
                _textGraphics.DrawLine(new Pen(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(r)), (float)thickness), MetricsHelper.ToGdi(start), MetricsHelper.ToGdi(end));
                _textFlag = true;
            }
        }

        public override void DrawPolygon(Brush brush, double thickness, params Point[] points)
        {
            if (thickness < 0.5)
            {
                return;
            }
            // The box is the points' plain extent with no thickness margin. Min and Max throw
            // InvalidOperationException when points is empty.
            Point p = new Point(points.Min(x => x.X), points.Min(x => x.Y));
            Size s = new Size(points.Max(x => x.X) - p.X, points.Max(x => x.Y) - p.Y);

            Rect r = new Rect(p, s);

            if (IsHalfTone(brush))
            {
                _imageGraphics.DrawPolygon(new Pen(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(r)), (float)thickness), points.Select(x => MetricsHelper.ToGdi(x)).ToArray());
                _imageFlag = true;
            }
            else
            {
                _textGraphics.DrawPolygon(new Pen(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(r)), (float)thickness), points.Select(x => MetricsHelper.ToGdi(x)).ToArray());
                _textFlag = true;
            }
        }

        /// <summary>
        /// Same bounding-box approach as DrawPolygon, with no thickness threshold because nothing
        /// is stroked.
        /// </summary>
        public override void FillPolygon(Brush brush, params Point[] points)
        {
            Point p = new Point(points.Min(x => x.X), points.Min(x => x.Y));
            Size s = new Size(points.Max(x => x.X) - p.X, points.Max(x => x.Y) - p.Y);

            Rect r = new Rect(p, s);

            if (IsHalfTone(brush))
            {
                _imageGraphics.FillPolygon(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(r)), points.Select(x => MetricsHelper.ToGdi(x)).ToArray());
                _imageFlag = true;
            }
            else
            {
                _textGraphics.FillPolygon(DrawingHelper.ToGdi(brush, MetricsHelper.ToGdi(r)), points.Select(x => MetricsHelper.ToGdi(x)).ToArray());
                _textFlag = true;
            }
        }

        /// <summary>
        /// Line images go to the text layer and all other image types to the image layer. The image
        /// is drawn scaled into a rectangle of its declared Size.
        /// </summary>
        public override void DrawImage(Pelredex.Graphics.Image src, Point dst)
        {
            src.CheckOwner(this);

            if (src.Type == ImageType.LineImage)
            {
                _textGraphics.DrawImage(src.GdiImage, new System.Drawing.Rectangle(MetricsHelper.ToGdi(dst), MetricsHelper.ToGdi(src.Size)));
                _textFlag = true;
            }
            else
            {
                _imageGraphics.DrawImage(src.GdiImage, new System.Drawing.Rectangle(MetricsHelper.ToGdi(dst), MetricsHelper.ToGdi(src.Size)));
                _imageFlag = true;
            }
        }

        /// <summary>
        /// Draws the srcRect portion of the image in pixel units at dst, choosing the layer by
        /// image type as in the overload above.
        /// </summary>
        public override void DrawImage(Pelredex.Graphics.Image src, Point dst, Rect srcRect)
        {
            if (src.Type == ImageType.LineImage)
            {
                _textGraphics.DrawImage(src.GdiImage, (float)dst.X, (float)dst.Y, MetricsHelper.ToGdi(srcRect), GraphicsUnit.Pixel);
                _textFlag = true;
            }
            else
            {
                _imageGraphics.DrawImage(src.GdiImage, (float)dst.X, (float)dst.Y, MetricsHelper.ToGdi(srcRect), GraphicsUnit.Pixel);
                _imageFlag = true;
            }
        }

        /// <summary>
        /// The Add methods only queue controls; nothing is written until SendBlocks runs
        /// SetControls.
        /// </summary>
        public override void AddListBox(ListBox listBox)
        {
            _controlLayer.Add(listBox);
        }

        public override void AddButton(Button button)
        {
            _controlLayer.Add(button);
        }

        public override void AddCheckBox(CheckBox checkBox)
        {
            _controlLayer.Add(checkBox);
        }

        public override void AddDropBox(DropBox dropBox)
        {
            _controlLayer.Add(dropBox);
        }

        public override void AddImageButton(ImageButton imageButton)
        {
            _controlLayer.Add(imageButton);
        }

        public override void AddInput(Input input)
        {
            _controlLayer.Add(input);
        }

        public override void AddSelectable(SelectableArea selectable)
        {
            _controlLayer.Add(selectable);
        }

        /// <summary>
        /// Starts a function-call message with no header fields. Sections are opened via
        /// NewFuncCallSection and the message is sent by FinishFuncCall.
        /// </summary>
        public override void StartFuncCall()
        {
            _currentMessage = PelredexBinaryMessage.GetInstance(CommandCode.KCmdExternalize, 0, _appId);
        }

        public override void FinishFuncCall()
        {
            // Goes through FinishExternalize, so function-call messages also get any pending
            // images appended and the cache pruned.
            FinishExternalize();
        }

        /// <summary>
        /// Descends into a new level tagged with the section code, then writes the function code
        /// and call ID as 16-bit values.
        /// </summary>
        public override void NewFuncCallSection(SectionCodes sectionCode, FuncCodes funcCode, int callID)
        {
            _currentMessage.Down((CommandCode)sectionCode);
            _currentMessage.Add16((ushort)funcCode);
            _currentMessage.Add16((ushort)callID);
        }

        public override void SetZoomOrSwitchFlag(bool aValue)
        {
            // do nothing here
        }

        /// <summary>
        /// Writes the same header as SendBlocks: a zero length placeholder, a fill byte and a zero
        /// 16-bit field. It then descends so that sections nest under it.
        /// </summary>
        public override void StartExternalize()
        {
            _currentMessage = PelredexBinaryMessage.GetInstance(CommandCode.KCmdInternalize, 0, _appId);

            _currentMessage.Add24(0);                             // command length
            _currentMessage.Add8(0);                              // fill
            _currentMessage.Add16(0);
            _currentMessage.Down();                               // TLV
        }

        /// <summary>
        /// Appends pixel data for the referenced images the client does not hold, finalises and
        /// sends the message, then prunes the cache. The message field is cleared at the end, so a
        /// new start call is needed before building again.
        /// </summary>
        public override void FinishExternalize()
        {
            // Images the client already caches are removed from the pending set, so only their
            // references (written earlier by AddImage) travel in this message.
            cmdImages.RemoveWhere(i => imageCache[i].ClientCache == ImageCache.Cached);
            if (cmdImages.Count > 0)
            {
                // Climbs one level so the images section is a sibling of the content sections, not
                // nested inside the last one.
                SectionUp(1);
                NewSection(null, SectionCodes.KCmdImages);

                // The count is taken after pruning, so it matches the number of AddImageData calls
                // that follow.
                Add16(cmdImages.Count); // num images

                foreach (int id in cmdImages)
                {
                    AddImageData(imageCache[id]);
                }
            }

            // Cleared before sending, so the next message starts with no pending images.
            cmdImages.Clear();

            _currentMessage.FinalizeMessage();

            _api.SendMessage(_currentMessage);

            // drop all non-persistent images from cache
            List<int> keyToRemove = new List<int>();
            // Runs after the send. Entries still marked not-cached, or not persistent, are
            // removed; only persistent images the client has cached survive to later messages.
            imageCache.ForEach(p =>
            {
                if (p.Value.ClientCache == ImageCache.NotCached || !p.Value.Persistent) keyToRemove.Add(p.Key);
            });
            keyToRemove.ForEach(i => imageCache.Remove(i));

            _currentMessage = null;
        }

        /// <summary>
        /// With a null control, only the section code is written. FinishExternalize and
        /// SendRequestedImages use this to open a bare images section.
        /// </summary>
        public override void NewSection(UIElement control, SectionCodes sectionCode)
        {
            PelredexSize sSize = new PelredexSize(PhysicalWidth, PhysicalHeight);

            _currentMessage.StartNewSection((CommandCode)sectionCode);

            if (control == null)
            {
                return;
            }

            _currentMessage.Add16((ushort)control.ElementID);

            // Every flag is honoured here, unlike ExternalizeUIElement. The optional fields follow
            // in a fixed order: margin, padding, origin, size, horizontal and vertical alignment,
            // then background.
            StandardFlags flags = control.StandardFlags;
            _currentMessage.Add16((ushort)flags);

            if ((flags & StandardFlags.EFlagMargin) == StandardFlags.EFlagMargin)
            {
                _currentMessage.Add16((ushort)control.Margin.Left.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Margin.Top.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Margin.Right.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Margin.Bottom.GetAbsolute(sSize));
            }

            if ((flags & StandardFlags.EFlagPadding) == StandardFlags.EFlagPadding)
            {
                _currentMessage.Add16((ushort)control.Padding.Left.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Padding.Top.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Padding.Right.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Padding.Bottom.GetAbsolute(sSize));
            }

            if ((flags & StandardFlags.EFlagOrigin) == StandardFlags.EFlagOrigin)
            {
                _currentMessage.AddPoint(control.Origin);
            }

            if ((flags & StandardFlags.EFlagSize) == StandardFlags.EFlagSize)
            {
                _currentMessage.Add16((ushort)control.Width.GetAbsolute(sSize));
                _currentMessage.Add16((ushort)control.Height.GetAbsolute(sSize));
            }

            if ((flags & StandardFlags.EFlagHAlignment) == StandardFlags.EFlagHAlignment)
            {
                _currentMessage.Add8((byte)control.HorizontalAlignment);
            }

            if ((flags & StandardFlags.EFlagVAlignment) == StandardFlags.EFlagVAlignment)
            {
                _currentMessage.Add8((byte)control.VerticalAlignment);
            }

            if ((flags & StandardFlags.EFlagBackground) == StandardFlags.EFlagBackground)
            {
                AddBrush(control.Background);
            }
        }

        public override void SectionUp()
        {
            _currentMessage.Up();
        }

        /// <summary>
        /// A level of zero or less climbs nothing.
        /// </summary>
        public override void SectionUp(int level)
        {
            for (int i = 0; i < level; i++)
            {
                _currentMessage.Up();
            }
        }

        public override void SectionDown()
        {
            _currentMessage.Down();
        }

        /// <summary>
        /// The Add methods narrow by cast and keep the low bits, so Add8(300) writes 44 and
        /// Add16(-1) writes 65535.
        /// </summary>
        public override void Add8(int param)
        {
            _currentMessage.Add8((byte)param);
        }

        public override void Add16(int param)
        {
            _currentMessage.Add16((ushort)param);
        }

        public override void Add24(int param)
        {
            _currentMessage.Add24((uint)param);
        }

        public override void Add32(int param)
        {
            _currentMessage.Add32((uint)param);
        }

        public override void AddPoint(Point param)
        {
            _currentMessage.AddPoint(param);
        }

        public override void AddSize(Size param)
        {
            _currentMessage.AddSize(param);
        }

        public override void AddRect(Rect param)
        {
            _currentMessage.AddRect(param);
        }

        public override void AddString(string param)
        {
            _currentMessage.AddString(param);
        }

        /// <summary>
        /// Each brush starts with a 24-bit byte length that includes its own 3 bytes, followed by a
        /// type byte. Brush types outside these three cases write nothing at all.
        /// </summary>
        public override void AddBrush(Brush brush)
        {
            switch (brush.Type)
            {
                case BrushType.Color:
                    {
                        SolidColorBrush b = brush as SolidColorBrush;

                        // 3 length bytes, 1 type byte and a 4-byte ARGB colour give 8.
                        _currentMessage.Add24(3 + 1 + 4); // 8

                        _currentMessage.Add8((byte)BrushType.Color);

                        _currentMessage.Add32((uint)(b.Color.ToArgb()));
                    }
                    break;
                case BrushType.Gradient:
                    {
                        GradientBrush b = brush as GradientBrush;
                        int gradAmount = b.Offsets.Count;

                        // The length adds 2 bytes per offset and 4 per colour to a 7-byte header.
                        // Three stops give 7 + 6 + 12 = 25.
                        _currentMessage.Add24((uint)(3 + 1 + 1 + 2 + gradAmount * 2 + gradAmount * 4));
                        _currentMessage.Add8((byte)BrushType.Gradient);
                        _currentMessage.Add8((byte)b.Direction);
                        _currentMessage.Add16((ushort)gradAmount);

                        for (int i = 0; i < gradAmount; i++)
                        {
                            double offset = b.Offsets[i];
                            // Offsets must lie in [0, 1]; an out-of-range offset throws partway
                            // through the brush, after its header is already written.
                            if (offset < 0 || offset > 1) throw new ArgumentOutOfRangeException("Gradient offset out of range");
                            // The offset is scaled to 16 bits and truncated: 0.5 becomes 32767 and
                            // 1.0 becomes 65535.
                            _currentMessage.Add16((ushort)(b.Offsets[i] * UInt16.MaxValue));
                        }

                        // All offsets come first, then all colours, in the same stop order. Colors
                        // is indexed with the offset count, so it needs at least that many
                        // entries.
                        for (int i = 0; i < gradAmount; i++)
                        {
                            _currentMessage.Add32((uint)(b.Colors[i].ToArgb()));
                        }
                    }
                    break;
                case BrushType.Image:
                    {
                        ImageBrush b = brush as ImageBrush;

                        // 3 + 1 + 1 + 4 + 4 + 2 = 15: length, type and wrap mode, plus the ID,
                        // size and flags fields that AddImage writes through AddImageRef.
                        _currentMessage.Add24((uint)(3 + 1 + 1 + 4 + 4 + 2));

                        _currentMessage.Add8((byte)BrushType.Image);

                        _currentMessage.Add8((byte)b.WrapMode);

                        AddImage(b.Image);
                    }
                    break;
                default:
                    break;
            }
        }

        public override void AddImage(System.Drawing.Image param, EncodingFormat encodingFormat)
        {
            _currentMessage.AddImage(param, encodingFormat, Quality);
        }

        /// <summary>
        /// Writes only a reference inline and queues the ID. The pixel data follows in
        /// FinishExternalize's images section unless the client already caches it. Because
        /// cmdImages is a set, an image referenced twice is queued once.
        /// </summary>
        public override void AddImage(Pelredex.Graphics.Image img)
        {
            img.CheckOwner(this);
            ImageCacheAdd(img);
            cmdImages.Add(img.ID);

            AddImageRef(img);
        }

        /// <summary>
        /// The flags word is always zero in a reference.
        /// </summary>
        public override void AddImageRef(Pelredex.Graphics.Image img)
        {
            Add32(img.ID);  // ID
            AddSize(img.Size);   // size
            Add16(0);               // flags
        }

        /// <summary>
        /// Sends pixel data only for non-persistent images or persistent ones the client lacks. A
        /// persistent image is marked Cached once sent, so later messages send only its reference.
        /// </summary>
        public override void AddImageData(Pelredex.Graphics.Image img)
        {
            if (!img.Persistent || img.ClientCache == ImageCache.NotCached)
            {
                Add32(img.ID);  // ID
                Add8(img.Persistent ? 1 : 0);   // flags
                AddImage(img.GdiImage, img.EncodingFormat);
                if (img.Persistent)
                {
                    img.ClientCache = ImageCache.Cached;
                }
            }
        }

        /// <summary>
        /// The first image registered under an ID is kept; a later image with the same ID is not
        /// stored.
        /// </summary>
        public override void ImageCacheAdd(Pelredex.Graphics.Image img)
        {
            if (!imageCache.ContainsKey(img.ID))
            {
                imageCache.Add(img.ID, img);
            }
        }

        /// <summary>
        /// Keeps the entry but marks it not cached. Its next reference will resend the data, and
        /// the next FinishExternalize prunes it if it is still marked that way.
        /// </summary>
        public override void ImageCacheDrop(int ID)
        {
            if (imageCache.ContainsKey(ID))
            {
                imageCache[ID].ClientCache = ImageCache.NotCached;
            }
        }

        /// <summary>
        /// Marks every image as not cached before clearing the cache, so image objects still held
        /// elsewhere will send their data again when next added.
        /// </summary>
        public override void ImageCacheDrop()
        {
            foreach (KeyValuePair<int, Pelredex.Graphics.Image> pair in imageCache)
            {
                pair.Value.ClientCache = ImageCache.NotCached;
            }
            imageCache.Clear();
        }

        /// <summary>
        /// Status updates for IDs absent from the cache, or mapped to null, are ignored.
        /// </summary>
        public override void ImageCacheCientStatusUpdate(int ID, ImageCache status)
        {
            Pelredex.Graphics.Image img;
            if (imageCache.TryGetValue(ID, out img) && img.IsNotNull())
            {
                img.ClientCache = status;
            }
        }

        /// <summary>
        /// An unknown ID counts as not cached.
        /// </summary>
        public override bool ImageIsNotCached(int ID)
        {
            return !imageCache.ContainsKey(ID) || imageCache[ID].ClientCache == ImageCache.NotCached;
        }

        /// <summary>
        /// Builds and sends a message holding only an images section, with data for each requested
        /// ID the client lacks. Unlike FinishExternalize, no image count precedes the entries.
        /// </summary>
        public override void SendRequestedImages(List<int> imgList)
        {
            StartExternalize();
            NewSection(null, SectionCodes.KCmdImages);

            foreach (int id in imgList)
            {
                if (ImageIsNotCached(id))
                {
                    AddImageData(imageCache[id]);
                }
            }

            FinishExternalize();
        }
    }
}
