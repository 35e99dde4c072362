/*
 * Implements IPainter with no effect, through one shared instance reached via Instance. Drawing,
 * control registration, serialization and image-cache calls are accepted and discarded. Queries
 * return fixed values: mostly -1, with false, empty strings, None enum members or 0 in a few
 * places. Besides the shared instance, the only stored value is Quality.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Pelredex.Graphics
{
	internal sealed class FakePainter : IPainter
	{
		/// <summary>
		/// Always 0, so every caller receives the same ID.
		/// </summary>
		public int NextId() {
			return 0;
		}
		/// <summary>
		/// Stored, but nothing in this class reads it.
		/// </summary>
		public int Quality { get; set; }

		/// <summary>
		/// Private, so the static instance below is the only one.
		/// </summary>
		private FakePainter() {}

		/// <summary>
		/// Created once at type initialization and shared by every caller of Instance.
		/// </summary>
		private static FakePainter _instance = new FakePainter();
		public static FakePainter Instance {
			get { return _instance; }
		}
		/// <summary>
		/// Write-only, and the value is discarded; nothing here depends on the screen.
		/// </summary>
		public Screen Screen {
			set {}
		}
		#region IPainter member

		public double PhysicalWidth {
			get { throw new NotImplementedException(); }
		}
		public double PhysicalHeight {
			get { throw new NotImplementedException(); }
		}
		/// <summary>
		/// -1 is returned as the UI model whatever the device.
		/// </summary>
		public int UIModel {
			get { return -1; }
		}
		/// <summary>
		/// Reports no color scheme.
		/// </summary>
		public ColorScheme UIColorScheme {
			get { return ColorScheme.None; }
		}
		/// <summary>
		/// Always reads false and ignores assignments, so a caller that sets the flag and then
		/// checks it sees false.
		/// </summary>
		public bool InvalidateFlag {
			get {
				return false;
			}
			set {}
		}
		public void LogWrite(string text) {}
		/// <summary>
		/// Like the drawing calls that follow, these methods return at once without touching any
		/// canvas.
		/// </summary>
		public void InvalidateCanvas (){}

		public void InitScreen (){}
		public void InitScreen (double width, double height){}
		public void InitScreen (double width, double height, HorizontalAlignment hAlignment, 
		                        VerticalAlignment vAlignment){}
		public void ClearCanvas (){}
		public void SetControlMode (bool mode){}
		/// <summary>
		/// Always -1, and SetFocus below does not change this.
		/// </summary>
		public int GetFocus (){
			return -1;
		}
		public void SetFocus (int elemId){}
		
		/// <summary>
		/// All fill and draw overloads ignore their arguments, including null brushes or empty
		/// point arrays.
		/// </summary>
		public void FillBackground (Brush brush, Rect rect){}
		public void FillBackground (Brush brush, double x, double y, double width, double height){}
		public void FillRectangle (Brush brush, Rect rect){}
		public void FillRectangle (Brush brush, double x, double y, double width, double height){}
		public void DrawRectangle (Brush brush, double thickness, Rect rect){}
		public void DrawRectangle (Brush brush, double thickness, double x, double y, double width, double height){}
		public void FillEllipse (Brush brush, Rect rect){}
		public void FillEllipse (Brush brush, double x, double y, double width, double height){}
		public void DrawEllipse (Brush brush, double thickness, Rect rect){}
		public void DrawEllipse (Brush brush, double thickness, double x, double y, double width, double height){}
		public void DrawString (string s, Font font, Brush brush, Point point){}
		public void DrawString (string s, Font font, Brush brush, Rect layoutRectangle){}
		public void DrawString (string s, Font font, Brush brush, Rect layoutRectangle, TextAlignment align, 
								bool singleLine){}
		public void DrawLine (Brush brush, double thickness, Point start, Point end){}
		public void DrawLine (Brush brush, double thickness, double x1, double y1, double x2, double y2){}
		public void DrawPolygon (Brush brush, double thickness, params Point[] points){}
		public void FillPolygon (Brush brush, params Point[] points){}
		public void DrawImage (Image src, Point dst){}
		public void DrawImage (Image src, Point dst, Rect srcRect){}

		/// <summary>
		/// Control registration is discarded, so nothing is stored under any control ID.
		/// </summary>
		public void AddListBox(ListBox listBox){}
		public void AddButton(Button button){}
		public void AddCheckBox(CheckBox checkBox){}
		public void AddDropBox(DropBox dropBox){}
		public void AddImageButton(ImageButton imageButton){}
		public void AddInput(Input input){}
		public void AddSelectable (SelectableArea selectable){}
		/// <summary>
		/// Returns false whatever value is passed, and stores nothing.
		/// </summary>
		public bool SetControlOverlayFlag(bool aNewValue){ return false; }

		/// <summary>
		/// Returns 0, unlike the other control-creating methods below, which return -1.
		/// </summary>
		public int Selectable (Rect rect){
			return 0;
		}
		public int InputArea (Rect rect, int id){
			return -1;
		}
		public int TextBox (Rect rect){
			return -1;
		}
		public int Button (Rect rect){
			return -1;
		}
		public int ImageButton (Rect rect){
			return -1;
		}
		public int CheckBox (Rect rect, int id){
			return -1;
		}
		public int ListBox (Rect rect, int id){
			return -1;
		}
		public int DropBox (Rect rect, int id){
			return -1;
		}
		public int LinearLayout (Rect rect){
			return -1;
		}
		/// <summary>
		/// The per-control setters ignore the ID, so any value, including -1, is accepted.
		/// </summary>
		public void SetForeground (int controlId, Brush foreground){}
		public void SetBackground (int controlId, Brush background){}
		public void SetFlags (int controlId, int aFlags){}
		public void SetFlags (int controlId, int aStandardFlags, int aControlFlags){}
		public void SetText (int controlId, string text){}
		/// <summary>
		/// Reads back an empty string even after SetText, since nothing is stored.
		/// </summary>
		public string GetText (int controlId){ return String.Empty; }
		public void SetIndex (int controlId, int index){}
		public void SetPrompt (int controlId, string text){}
		/// <summary>
		/// -1 regardless of any earlier SetIndex.
		/// </summary>
		public int GetIndex (int controlId){ return -1; }
		public void SetClickable (int controlId, bool flag){}
		public void SetAutoSelection (int controlId, bool flag){}
		public void SetFont (int controlId, Font font){}
		public void SetTextAlignment (int controlId, TextAlignment textAlignment){}
		public void SetPadding (int controlId, Thickness padding){}
		public void SetMargin (int controlId, Thickness margin){}
		public void SetHorizontalAlignment (int controlId, HorizontalAlignment alignment){}
		public void SetVerticalAlignment (int controlId, VerticalAlignment alignment){}
		public void SetInputMode (int controlId, InputMode inputMode ){}
		public void SetOrientation (int controlID, Orientation orientation ){}
		public void SetScrollDirection (int controlID, Direction scrollDirection ){}
		public void SetBufSize (int controlID, int bufSize ){}
		public void SetInitialFocus (int controlID, int initialFocus ){}
		public void AddElem (int controlID, int elemID ){}
		public void AddItem (int controlID, string item ){}
		public void SetCheckBoxValue (int controlID, bool value ){}
		/// <summary>
		/// false regardless of any earlier SetCheckBoxValue.
		/// </summary>
		public bool GetCheckBoxValue (int controlID ){ return false; }
		public void Clear (int controlID){}
		public void SetImage (int aControlID, Image aSrc){}
		public void SetSelectedImage (int aControlID, Image aSrc){}
		public void ClearRect(Rect rect){}

		/// <summary>
		/// No message is started or finished, so the call sections below are written nowhere.
		/// </summary>
		public void StartFuncCall (){}

		public void FinishFuncCall (){}

		public void NewFuncCallSection(SectionCodes sectionCode, FuncCodes funcCode, int callID) {}

		/// <summary>
		/// -1 is handed out as the call ID, and the getters keyed by call ID ignore whatever ID
		/// they get.
		/// </summary>
		public int GetCallID() {
			return -1;
		}

		public int LocationMonitor() {
			return -1;
		}
		/// <summary>
		/// The positioning getters return None or -1 for every call ID.
		/// </summary>
		public FunctionRC GetRC (int callID){ return FunctionRC.None; }
		public PositioningMode GetPositioningMode (int callID){ return PositioningMode.None; }
		public void SetPositioningMode (int callID, PositioningMode positioningMode){ }
		public int GetTimeOut (int callID){ return -1; }
		public void SetTimeOut (int callID, int aTimeout){}
		public int GetInterval (int callID){ return -1; }
		public void SetInterval (int callID, int aInterval){}

		public PositioningFunctionRC GetSpecificRC (int callID){ return PositioningFunctionRC.None; }
		public double GetLatitude (int callID){ return -1; }
		public double GetLongitude (int callID){ return -1; }
		public int GetAltitude (int callID){ return -1; }
		public int GetHAccuracy (int callID){ return -1; }
		public int GetVAccuracy (int callID){ return -1; }
		public double GetBearing (int callID){ return -1; }

		/// <summary>
		/// Returns -1, like LocationMonitor.
		/// </summary>
		public int BarcodeReader() {
			return -1;
		}
		
		public void SetBarcodeTypes (int callID, BarcodeTypes types){}
		/// <summary>
		/// Barcode results are empty strings, not null.
		/// </summary>
		public string GetBarcodeMain (int callID){ return ""; }
		public string GetBarcodeAdditional (int callID){ return ""; }

		public void SetZoomOrSwitchFlag(bool aValue){}

		/// <summary>
		/// The externalize bracket, and the section and Add calls inside it, produce no output.
		/// </summary>
		public void StartExternalize() {}
		public void FinishExternalize() {}

		public void NewSection(UIElement control, SectionCodes sectionCode){}
		public void SectionUp(){}
		public void SectionUp(int level){}
		public void SectionDown(){}

		/// <summary>
		/// Each serializer drops its value without checking whether it fits the stated width.
		/// </summary>
		public void Add8(int param){}
		public void Add16(int param){}
		public void Add24(int param){}
		public void Add32(int param){}
		public void AddPoint(Point param){}
		public void AddSize(Size param){}
		public void AddRect(Rect param){}
		public void AddString(string param){}

		public void AddBrush(Brush brush){}

		/// <summary>
		/// Images are neither encoded nor referenced.
		/// </summary>
		public void AddImage(System.Drawing.Image param, EncodingFormat encodingFormat){}
		public void AddImage(Image param){}
		public void AddImageRef(Image param){}
		public void AddImageData(Image param){}

		/// <summary>
		/// Nothing enters the cache, so the drop and status-update calls have nothing to act on.
		/// </summary>
		public void ImageCacheAdd(Image img){}
		public void ImageCacheDrop(int ID){}
		public void ImageCacheDrop(){}
		public void ImageCacheCientStatusUpdate(int ID, ImageCache status){}
		/// <summary>
		/// Always true: no image is ever cached here, so every ID is reported as not cached.
		/// </summary>
		public bool ImageIsNotCached(int ID){ return true; }

		/// <summary>
		/// Ignores the list, whether null, empty or filled.
		/// </summary>
		public void SendRequestedImages(List<int> param){}
		#endregion
	}
}
