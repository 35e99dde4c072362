/*
 * Serializes UI scenes and function calls into a PelredexBinaryMessage and sends it through the
 * application API. StartExternalize or StartFuncCall opens _currentMessage, and NewSection,
 * SectionUp, SectionDown and the Add methods write into it. FinishExternalize appends pending
 * image data, finalizes and sends the message, then sets it to null, so writes outside that
 * bracket have no open message. Images are written as references while the scene is built, and
 * their pixel data is added at the end only for IDs the client does not already hold. The image
 * cache outlives each message, so persistent images are sent once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Pelredex.Subcore;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
	internal class NativeBasicPainter : AbstractPainter
	{
		/// <summary>
		/// appId is stamped on both kinds of message this painter opens.
		/// </summary>
		public NativeBasicPainter(Pelredex.Subcore.ApplicationApi api, uint appId){
			_api = api;
			_appId = appId;
			InvalidateFlag = false;
		}
		#region AbstractPainter Members

		public override double PhysicalWidth {
			// The physical screen size caps image scaling in OptimizeSize and resolves relative
			// lengths in NewSection.
			get { return _api.Info.ScreenSize.Width; }
		}
		public override double PhysicalHeight {
			get { return _api.Info.ScreenSize.Height; }
		}
		public override int UIModel {
			get { return (int)_api.Info.UIModel; }
		}
		public override ColorScheme UIColorScheme {
			get { return (ColorScheme)_api.Info.UIColorScheme; }
		}
		public override bool InvalidateFlag { get; set; }

		public override void LogWrite(string text){
			Pelredex.Subcore.Trace.LogWrite(text);
		}

		// Control registration functions
		public override void AddListBox(ListBox listBox){}
		public override void AddButton(Button button){}
		public override void AddCheckBox(CheckBox checkBox){}
		public override void AddDropBox(DropBox dropBox){}
		public override void AddImageButton(ImageButton imageButton){}
		public override void AddInput(Input input){}
		public override void AddSelectable(SelectableArea selectable){}
		
		// Drawing functions

		public override void InitScreen() {
			// not implemented
		}
		public override void InitScreen(double width, double height) {
			// not implemented
		}
		public override void InitScreen(double width, double height, HorizontalAlignment hAlignment, 
		                      VerticalAlignment vAlignment) {
			// not implemented
		}
		public override void FillBackground(Brush brush, Rect rect) {
			// not implemented
		}

		public override void FillBackground(Brush brush, double x, double y, double width, double height) {
			// not implemented
		}

		public override void FillRectangle(Brush brush, Rect rect) {
			// not implemented
		}

		public override void DrawRectangle(Brush brush, double thickness, Rect rect) {
			// not implemented
		}

		public override void FillEllipse(Brush brush, Rect rect) {
			// not implemented
		}

		public override void FillEllipse(Brush brush, double x, double y, double width, double height) {
			// not implemented
		}

		public override void DrawEllipse(Brush brush, double thickness, Rect rect) {
			// not implemented
		}

		public override void DrawString(string s, Font font, Brush brush, Point point) {
			// not implemented
		}

		public override void DrawString(string s, Font font, Brush brush, Rect layoutRectangle) {
			// not implemented
		}

		public override void DrawString(string s, Font font, Brush brush,
			Rect layoutRectangle, TextAlignment align, bool singleLine) {
			// not implemented
		}

		public override void DrawLine(Brush brush, double thickness, Point start, Point end) {
			// not implemented
		}

		public override void DrawPolygon(Brush brush, double thickness, params Point[] points) {
			// not implemented
		}

		public override void FillPolygon(Brush brush, params Point[] points) {
			// not implemented
		}

		public override void DrawImage(Image src, Point dst) {
			// not implemented
		}

		public override void DrawImage(Image src, Point dst, Rect srcRect) {
			// not implemented
		}

		public override void StartFuncCall() {
			// Unlike StartExternalize, this reserves no length or template header.
			_currentMessage = PelredexBinaryMessage.GetInstance((Pelredex.Subcore.CommandCode)(byte)Pelredex.Subcore.CommandCode.Key_FuncCall, 0, _appId);
		}

		public override void FinishFuncCall() {
			// Reuses FinishExternalize, so pending image data is appended and the message is sent
			// just as for a scene.
			FinishExternalize();
		}

		public override void NewFuncCallSection(SectionCodes sectionCode, FuncCodes funcCode, int callID) {
			// Opens a nested level tagged with the section code, then writes the function code and
			// call ID as 16-bit values; in an unchecked context, IDs above 65535 keep only their
			// low 16 bits.
			_currentMessage.Down((Pelredex.Subcore.CommandCode)(byte)sectionCode);
			_currentMessage.Add16((ushort)funcCode);
			_currentMessage.Add16((ushort)callID);
		}

		public override void SetZoomOrSwitchFlag(bool aValue){ /* not implemented */ }

		public override void StartExternalize() {
			_currentMessage = PelredexBinaryMessage.GetInstance((Pelredex.Subcore.CommandCode)(byte)Pelredex.Subcore.CommandCode.Key_Scene, 0, _appId);
			_currentMessage.Add24(0); // Reserved three-byte space for the command length
			_currentMessage.Add8(0);  // UInt8 TemplateCount
			_currentMessage.Add16(0); // UInt16 TemplateID
			// Later writes go one level below the header.
			_currentMessage.Down();
		}

		/// <summary>
		/// The lookup below succeeds because AddImage puts each ID into imageCache before adding it
		/// to cmdImages. IDs the client already holds are removed so their data is not sent again.
		/// </summary>
		public override void FinishExternalize() {

			// Clean up images that don't have to be sent:
			cmdImages.RemoveWhere((i) => imageCache[i].ClientCache == ImageCache.Cached);
			if(cmdImages.Count > 0) {
				// Steps up one level so the image section sits beside the scene content rather
				// than inside it.
				SectionUp(1);
				NewSection(null, SectionCodes.KCmdImages);
				// The count is written before the data and already excludes images marked Cached.
				Add16(cmdImages.Count);
				foreach(int i in cmdImages)
					AddImageData(imageCache[i]);
			}
			// Cleared so the next message starts with no pending images.
			cmdImages.Clear();


			_currentMessage.FinalizeMessage();
			_api.SendMessage(_currentMessage);

			// Drop images uploaded as per one-time request
			List<int> toRemove = new List<int>();
			// Persistent images sent above are now marked Cached and stay in the cache.
			// Non-persistent ones and those still NotCached are removed, so their next AddImage
			// registers and sends them again. Keys are collected first so the dictionary is not
			// changed while it is being iterated.
			imageCache.ForEach(p => { if(p.Value.ClientCache == ImageCache.NotCached || !p.Value.Persistent) toRemove.Add(p.Key); });
			toRemove.ForEach(i => imageCache.Remove(i));
			// Null marks that no message is open until the next Start call.
			_currentMessage = null;
		}
		
		public override void NewSection(UIElement control, SectionCodes sectionCode) {
			// Relative margins, paddings and sizes are resolved against the physical screen size.
			PelredexSize size = new PelredexSize(PhysicalWidth, PhysicalHeight);
			_currentMessage.StartNewSection((Pelredex.Subcore.CommandCode)(byte)sectionCode);
			// A null control writes only the section code, which is how the image sections are
			// opened.
			if(control == null)
				return;
			_currentMessage.Add16((ushort)control.ElementID);
			StandardFlags flags = control.StandardFlags;
			// The flags tell the receiver which optional fields follow. They are written in a
			// fixed order, so the reader must parse them in the same order.
			_currentMessage.Add16((ushort)flags);
			if((flags & StandardFlags.EFlagMargin) == StandardFlags.EFlagMargin) {
				// Margin sides are written left, top, right, bottom as 16-bit absolute values.
				_currentMessage.Add16((ushort)control.Margin.Left.GetAbsolute(size));
				_currentMessage.Add16((ushort)control.Margin.Top.GetAbsolute(size));
				_currentMessage.Add16((ushort)control.Margin.Right.GetAbsolute(size));
				_currentMessage.Add16((ushort)control.Margin.Bottom.GetAbsolute(size));
			}
			if((flags & StandardFlags.EFlagPadding) == StandardFlags.EFlagPadding) {
				_currentMessage.Add16((ushort)control.Padding.Left.GetAbsolute(size));
				_currentMessage.Add16((ushort)control.Padding.Top.GetAbsolute(size));
				_currentMessage.Add16((ushort)control.Padding.Right.GetAbsolute(size));
				_currentMessage.Add16((ushort)control.Padding.Bottom.GetAbsolute(size));
			}
			if((flags & StandardFlags.EFlagOrigin) == StandardFlags.EFlagOrigin) {
				_currentMessage.AddPoint(control.Origin);
			}
			if((flags & StandardFlags.EFlagSize) == StandardFlags.EFlagSize) {
				_currentMessage.Add16((ushort)control.Width.GetAbsolute(size));
				_currentMessage.Add16((ushort)control.Height.GetAbsolute(size));
			}
			if((flags & StandardFlags.EFlagHAlignment) == StandardFlags.EFlagHAlignment) {
				_currentMessage.Add8((byte)control.HorizontalAlignment);
			}
			if((flags & StandardFlags.EFlagVAlignment) == StandardFlags.EFlagVAlignment) {
				_currentMessage.Add8((byte)control.VerticalAlignment);
			}
			if((flags & StandardFlags.EFlagBackground) == StandardFlags.EFlagBackground) {
				AddBrush(control.Background);
			}
		}
		public override void SectionUp() {
			_currentMessage.Up();
		}
		public override void SectionUp(int level) {
			// A level of zero or less leaves the position unchanged.
			for(int i = 0; i < level; ++i) {
				_currentMessage.Up();
			}
		}
		public override void SectionDown() {
			_currentMessage.Down();
		}
		public override void Add8(int param) {
			// Each Add narrows its int to the stated width and keeps only the low bits, so
			// Add8(300) writes 44.
			_currentMessage.Add8((byte)param);
		}
		public override void Add16(int param) {
			_currentMessage.Add16((ushort)param);
		}
		public override void Add24(int param) {
			_currentMessage.Add24((uint)param);
		}
		public override void Add32(int param) {
			_currentMessage.Add32((uint)param);
		}
		public override void AddPoint(Point param) {
			_currentMessage.AddPoint(param);
		}
		public override void AddSize(Size param) {
			_currentMessage.AddSize(param);
		}
		public override void AddRect(Rect param) {
			_currentMessage.AddRect(param);
		}
		public override void AddString(string param) {
			_currentMessage.AddString(param);
		}
		public override void AddBrush(Brush brush) {
			// Each brush is written as a 24-bit byte length, an 8-bit kind tag (1 color, 2
			// gradient, 3 image) and a payload, and the length counts its own three bytes. A brush
			// of any other type writes nothing.
			switch (brush.Type) {
			case BrushType.Color:
				SolidColorBrush solidBrush = brush as SolidColorBrush;
				// 8 = 3 length bytes + 1 tag byte + 4 ARGB bytes.
				_currentMessage.Add24(8);
				_currentMessage.Add8(1);
				_currentMessage.Add32((uint)solidBrush.Color.ToArgb());
				break;
			
			case BrushType.Gradient:
				GradientBrush gradientBrush = brush as GradientBrush;
				int n = gradientBrush.Offsets.Count;
				// The 7 covers length, tag, direction and count; each stop adds a 16-bit offset
				// and a 32-bit color, so three stops give 25.
				_currentMessage.Add24((uint)(7 + n*6));
				_currentMessage.Add8(2);
				_currentMessage.Add8((byte)gradientBrush.Direction);
				_currentMessage.Add16((ushort)n);
				for(int i = 0; i < n; ++i) {
					double pos = gradientBrush.Offsets[i];
					// Offsets must lie in 0..1 and are scaled to 0..65535 with truncation, so 0.5
					// becomes 32767.
					if(pos < 0 || pos > 1)
						throw new ArgumentOutOfRangeException("Gradient offset out of range");
					_currentMessage.Add16((ushort)(pos * 0xffff));
				}
				// Colors are read by the offset index, so Colors needs at least as many entries as
				// Offsets.
				for(int i = 0; i < n; ++i)
					_currentMessage.Add32((uint)gradientBrush.Colors[i].ToArgb());
				break;

			case BrushType.Image:
				ImageBrush imgBrush = brush as ImageBrush;
				// The fixed 15 includes the image reference that AddImage writes next.
				_currentMessage.Add24(15);
				_currentMessage.Add8(3);
				_currentMessage.Add8((byte)imgBrush.WrapMode);
				AddImage(imgBrush.Image);
				break;
			}
		}

		public override void AddImage(System.Drawing.Image param, EncodingFormat encodingFormat) {
			// Encoding uses the painter's current Quality setting.
			_currentMessage.AddImage(param, encodingFormat, this.Quality);
		}

		public override void AddImage(Image img) {
			// Only the reference goes into this section; the pixel data is queued through
			// cmdImages and appended by FinishExternalize.
			img.CheckOwner(this);
			ImageCacheAdd(img);

			// Register image as sent and ready
			cmdImages.Add(img.ID);
			AddImageRef(img);
		}

		public override void AddImageRef(Image img) {
			Add32(img.ID);
			// Sends the optimized size so it matches the pixels that AddImageData transmits.
			AddSize(OptimizeSize(img.Size));
			Add16(0); // default display mode
		}

		public override void AddImageData(Image img) {
			// Only persistent images the client already holds are skipped; non-persistent ones are
			// sent every time.
			if(img.Persistent && img.ClientCache != ImageCache.NotCached)
				return; // Don't send already cached images.

			Add32(img.ID);
			Add8(img.Persistent ? 1 : 0); // erase cache flag

			bool clone;
			// Only a scaled copy is disposed, because when no scaling happens ou is the image's
			// own GdiImage, which must stay usable.
			var ou = OptimizeImage(img, out clone);
			AddImage(ou, img.EncodingFormat);
			if(clone)
				ou.Dispose();

			// Mark it as cached and continue
			if(img.Persistent)
				img.ClientCache = ImageCache.Cached;
		}

		public System.Drawing.Image OptimizeImage(Image img, out bool clone) {
			var newSize = OptimizeSize(img.Size);
			// Comparing the width alone is enough, because OptimizeSize scales both sides by one
			// factor, so an unchanged width means no scaling.
			if(newSize.Width == img.Width) {
				clone = false;
				return img.GdiImage;
			} else {
				clone = true;
				// Bitmap dimensions are truncated to whole pixels.
				var res = new System.Drawing.Bitmap(img.GdiImage, (int) newSize.Width, (int) newSize.Height);
				return res;
			}
		}

		public Size OptimizeSize(Size size) {
			// Avoid unnecessary drawing operations if the image cannot fit on a physical display
			double w = Math.Min(size.Width, this.PhysicalWidth);
			double h = Math.Min(size.Height, this.PhysicalHeight);
			// The smaller of the two ratios keeps the aspect ratio: a 1000x500 image on an 800x480
			// screen gets k = min(0.8, 0.96) = 0.8 and becomes 800x400.
			var k = Math.Min(w / size.Width, h / size.Height);
			// Images that already fit have k equal to 1 and are returned unchanged.
			if(k >= 1)
				return size;
			return new Size(k * size.Width, k * size.Height);
		}

		public override void ImageCacheAdd(Image img) {
			// The first image registered under an ID is kept, and a later one with the same ID is
			// ignored.
			if(!imageCache.ContainsKey(img.ID))
				imageCache.Add(img.ID, img);
		}
		public override void ImageCacheDrop(int ID) {
			// The entry stays but is marked NotCached, so its data is sent again on request, and
			// FinishExternalize then removes it.
			if(imageCache.ContainsKey(ID))
				imageCache[ID].ClientCache = ImageCache.NotCached;
		}
		public override void ImageCacheDrop() {
			// Every cached image is marked NotCached before the cache is cleared, so Image objects
			// still referenced elsewhere also report that state.
			foreach(var pair in imageCache)
				pair.Value.ClientCache = ImageCache.NotCached;
			imageCache.Clear();
		}
		public override void ImageCacheCientStatusUpdate(int ID, ImageCache status) {
			Image img;
			// An unknown ID leaves img null, and the update is ignored.
			imageCache.TryGetValue(ID, out img);
			if(img.IsNotNull())
				img.ClientCache = status;
		}
		public override bool ImageIsNotCached(int ID) {
			// An unknown ID counts as not cached.
			return !imageCache.ContainsKey(ID) || imageCache[ID].ClientCache == ImageCache.NotCached;
		}

		public override void SendRequestedImages(List<int> imgList) {
			// Builds a standalone scene message that holds only an image section. Unknown or
			// already cached IDs are skipped, and unlike FinishExternalize, no count precedes the
			// data.
			StartExternalize();
			NewSection(null, SectionCodes.KCmdImages);
			foreach(int ID in imgList) {
				if(imageCache.ContainsKey(ID) && ImageIsNotCached(ID))
					AddImageData(imageCache[ID]);
			}
			FinishExternalize();
		}
		#endregion

		private Pelredex.Subcore.ApplicationApi _api;
		private PelredexBinaryMessage _currentMessage;
		/// <summary>
		/// Keyed by Image.ID and kept across messages, unlike cmdImages.
		/// </summary>
		private Dictionary<int, Graphics.Image> imageCache = new Dictionary<int, Image>();
		/// <summary>
		/// IDs referenced in the message being built; because it is a set, an image used twice is
		/// sent once.
		/// </summary>
		private HashSet<int> cmdImages = new HashSet<int>();
		private uint _appId;

		public bool AllowSending { get; set; }

	}
}
