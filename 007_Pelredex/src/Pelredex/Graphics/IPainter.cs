/*
 * Declares everything an element can ask of a painter, in groups: device size, colour model and a
 * log; drawing primitives for the canvas; registration of interactive controls; bracketed function
 * calls and externalized sections; raw value writers; and an image cache that tracks the client's
 * status. Only the members are declared here. Function calls and externalizing each have a Start
 * and a Finish member, and sections are entered and left with NewSection, SectionUp and
 * SectionDown.
 */
using System.Collections.Generic;

namespace Pelredex.Graphics
{
    /// <summary>
    /// What elements see of a painter: the device size and model, drawing on the canvas (Basic
    /// model), and writing sections, controls and images into the message being built.
    /// </summary>
    internal interface IPainter
    {
        /// <summary>
        /// The device's physical size, which elements can only read.
        /// </summary>
        double PhysicalWidth { get; }
        double PhysicalHeight { get; }
        int UIModel { get; }
        ColorScheme UIColorScheme { get; }
        void LogWrite(string text);
        bool InvalidateFlag { get; set; }
        int Quality { get; set; }
        Screen Screen { set; }
        /// <summary>
        /// Gives a number from the painter on each call.
        /// </summary>
        int NextId();

        void InitScreen();
        void InitScreen(double width, double height);
        void InitScreen(double width, double height, HorizontalAlignment hAlignment, VerticalAlignment vAlignment);
        /// <summary>
        /// Each primitive has two overloads, one taking Rect or Point values and one taking loose
        /// coordinates, so callers can pass either form.
        /// </summary>
        void FillBackground(Brush brush, Rect rect);
        void FillBackground(Brush brush, double x, double y, double width, double height);
        void FillRectangle(Brush brush, Rect rect);
        void FillRectangle(Brush brush, double x, double y, double width, double height);
        void DrawRectangle(Brush brush, double thickness, Rect rect);
        void DrawRectangle(Brush brush, double thickness, double x, double y, double width, double height);
        void FillEllipse(Brush brush, Rect rect);
        void FillEllipse(Brush brush, double x, double y, double width, double height);
        void DrawEllipse(Brush brush, double thickness, Rect rect);
        void DrawEllipse(Brush brush, double thickness, double x, double y, double width, double height);
        void DrawString(string s, Font font, Brush brush, Point point);
        void DrawString(string s, Font font, Brush brush, Rect layoutRectangle);
        /// <summary>
        /// The fullest text overload, which adds an alignment and a single-line switch to the
        /// layout rectangle.
        /// </summary>
        void DrawString(string s, Font font, Brush brush, Rect layoutRectangle, TextAlignment align, bool singleLine);
        void DrawLine(Brush brush, double thickness, Point start, Point end);
        void DrawLine(Brush brush, double thickness, double x1, double y1, double x2, double y2);
        /// <summary>
        /// params lets callers list the vertices inline, in drawing order.
        /// </summary>
        void DrawPolygon(Brush brush, double thickness, params Point[] points);
        void FillPolygon(Brush brush, params Point[] points);
        void DrawImage(Image src, Point dst);
        void DrawImage(Image src, Point dst, Rect srcRect);

        /// <summary>
        /// There is one Add member for each control kind, and each takes the element it writes into
        /// the message.
        /// </summary>
        void AddListBox(ListBox listBox);
        void AddButton(Button button);
        void AddCheckBox(CheckBox checkBox);
        void AddDropBox(DropBox dropBox);
        void AddImageButton(ImageButton imageButton);
        void AddInput(Input input);
        void AddSelectable(SelectableArea selectable);

        /// <summary>
        /// StartFuncCall and FinishFuncCall bracket a function call, and NewFuncCallSection names
        /// the section code, the function code and the call id.
        /// </summary>
        void StartFuncCall();
        void FinishFuncCall();
        void NewFuncCallSection(SectionCodes sectionCode, FuncCodes funcCode, int callID);

        void SetZoomOrSwitchFlag(bool aValue);

        /// <summary>
        /// StartExternalize and FinishExternalize bracket the sections. NewSection opens a section
        /// for a control, and SectionUp and SectionDown move between nesting levels, with
        /// SectionUp(level) taking a count.
        /// </summary>
        void StartExternalize();
        void FinishExternalize();
        void NewSection(UIElement control, SectionCodes sectionCode);
        void SectionUp();
        void SectionUp(int level);
        void SectionDown();

        /// <summary>
        /// Each member appends one integer of 8, 16, 24 or 32 bits.
        /// </summary>
        void Add8(int param);
        void Add16(int param);
        void Add24(int param);
        void Add32(int param);
        void AddPoint(Point param);
        void AddSize(Size param);
        void AddRect(Rect param);
        void AddString(string param);
        void AddBrush(Brush brush);
        void AddImage(System.Drawing.Image param, EncodingFormat encodingFormat);
        void AddImage(Image param);
        void AddImageRef(Image param);
        void AddImageData(Image param);
        /// <summary>
        /// Cache bookkeeping by image id: add an image, drop one or all, record the status the
        /// client reports, ask whether an id is cached, and send the images the client asked for.
        /// </summary>
        void ImageCacheAdd(Image img);
        void ImageCacheDrop(int ID);
        void ImageCacheDrop();
        void ImageCacheCientStatusUpdate(int ID, ImageCache status);
        bool ImageIsNotCached(int ID);
        void SendRequestedImages(List<int> param);
    }
}
