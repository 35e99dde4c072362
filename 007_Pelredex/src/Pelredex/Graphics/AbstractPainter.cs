/*
 * Base class for painters: it declares the drawing, control, section-encoding and image-cache
 * operations as abstract members, and it keeps three pieces of shared state for subclasses. The
 * overloads that take plain coordinates build a Rect or Point and forward to the abstract struct
 * overload. It keeps an object id counter, a quality value and the Screen reference. The counter
 * depends on the screen: Screen must be assigned before NextId wraps around, because the wrap
 * calls into _screen.
 */
using System;
using System.Collections.Generic;
using Pelredex.Graphics.Exceptions;
using Pelredex.GraphicsModel;

using Math = System.Math;

namespace Pelredex.Graphics {
    internal abstract class AbstractPainter : IPainter {
        /// <summary>
        /// Set only through the write-only Screen property and read by subclasses; NextId
        /// dereferences it when the id counter wraps.
        /// </summary>
        protected Screen _screen;
        public abstract double PhysicalWidth { get; }
        public abstract double PhysicalHeight { get; }
        public abstract int UIModel { get; }
        public abstract ColorScheme UIColorScheme { get; }
        public abstract void LogWrite(string text);
        public abstract bool InvalidateFlag { get; set; }
        public abstract void InitScreen();
        public abstract void InitScreen(double width, double height);
        public abstract void InitScreen(double width, double height, HorizontalAlignment hAlignment, VerticalAlignment vAlignment);
        public abstract void FillBackground(Brush brush, Rect rect);
        /// <summary>
        /// Like the other coordinate overloads below, this wraps its numbers into a Rect or Point
        /// and calls the abstract overload, so a subclass need only implement the struct form.
        /// </summary>
        public virtual void FillBackground(Brush brush, double x, double y, double width, double height) { FillBackground(brush, new Rect(x, y, width, height)); }
        public abstract void FillRectangle(Brush brush, Rect rect);
        public virtual void FillRectangle(Brush brush, double x, double y, double width, double height) { FillRectangle(brush, new Rect(x, y, width, height)); }
        public abstract void DrawRectangle(Brush brush, double thickness, Rect rect);
        public virtual void DrawRectangle(Brush brush, double thickness, double x, double y, double width, double height) { DrawRectangle(brush, thickness, new Rect(x, y, width, height)); }
        public abstract void FillEllipse(Brush brush, Rect rect);
        public virtual void FillEllipse(Brush brush, double x, double y, double width, double height) { FillEllipse(brush, new Rect(x, y, width, height)); }
        public abstract void DrawEllipse(Brush brush, double thickness, Rect rect);
        public virtual void DrawEllipse(Brush brush, double thickness, double x, double y, double width, double height) { DrawEllipse(brush, thickness, new Rect(x, y, width, height)); }
        public abstract void DrawString(string s, Font font, Brush brush, Point point);
        public abstract void DrawString(string s, Font font, Brush brush, Rect layoutRectangle);
        public abstract void DrawString(string s, Font font, Brush brush, Rect layoutRectangle, TextAlignment align, bool singleLine);
        public abstract void DrawLine(Brush brush, double thickness, Point start, Point end);
        public virtual void DrawLine(Brush brush, double thickness, double x1, double y1, double x2, double y2) { DrawLine(brush, thickness, new Point(x1, y1), new Point(x2, y2)); }
        public abstract void DrawPolygon(Brush brush, double thickness, params Point[] points);
        public abstract void FillPolygon(Brush brush, params Point[] points);
        public abstract void DrawImage(Image src, Point dst);
        public abstract void DrawImage(Image src, Point dst, Rect srcRect);

        public abstract void AddListBox(ListBox listBox);
        public abstract void AddButton(Button button);
        public abstract void AddCheckBox(CheckBox checkBox);
        public abstract void AddDropBox(DropBox dropBox);
        public abstract void AddImageButton(ImageButton imageButton);
        public abstract void AddInput(Input input);
        public abstract void AddSelectable(SelectableArea selectable);

        public abstract void StartFuncCall();
        public abstract void FinishFuncCall();
        public abstract void NewFuncCallSection(SectionCodes sectionCode, FuncCodes funcCode, int callID);

        public abstract void SetZoomOrSwitchFlag(bool aValue);

        public abstract void StartExternalize();
        public abstract void FinishExternalize();
        public abstract void NewSection(UIElement control, SectionCodes sectionCode);
        public abstract void SectionUp();
        public abstract void SectionUp(int level);
        public abstract void SectionDown();

        public abstract void Add8(int param);
        public abstract void Add16(int param);
        public abstract void Add24(int param);
        public abstract void Add32(int param);
        public abstract void AddPoint(Point param);
        public abstract void AddSize(Size param);
        public abstract void AddRect(Rect param);
        public abstract void AddString(string param);
        public abstract void AddBrush(Brush brush);
        public abstract void AddImage(System.Drawing.Image param, EncodingFormat encodingFormat);
        public abstract void AddImage(Image param);
        public abstract void AddImageRef(Image param);
        public abstract void AddImageData(Image param);
        public abstract void ImageCacheAdd(Image img);
        public abstract void ImageCacheDrop(int ID);
        public abstract void ImageCacheDrop();
        public abstract void ImageCacheCientStatusUpdate(int ID, ImageCache status);
        public abstract bool ImageIsNotCached(int ID);
        public abstract void SendRequestedImages(List<int> param);

        private int _currentId = 0;
        /// <summary>
        /// Returns ids from 1 up to 0xff01: at 0xff00 the check fails and 0xff01 is returned, and
        /// the next call resets to 0 and returns 1. The first call on a new painter returns 1
        /// because the counter starts at 0.
        /// </summary>
        public int NextId() {
            // Wrapping means ids handed out earlier will be reused, which is why the screen is
            // told to update before counting restarts.
            if (this._currentId > 0xff00) {
                // reset id
                this._currentId = 0;
                // invalidate all objectID sent
                this._screen.UpdateParent(true);
            }

            this._currentId++;
            return this._currentId;
        }

        /// <summary>
        /// Starts at 50 until a valid value is assigned.
        /// </summary>
        private int _quality = 50;

        public int Quality {
            get { return this._quality; }
            // Values outside 1 to 100 are silently ignored and the previous value stays, so
            // setting 0 or 101 leaves Quality unchanged.
            set {
                if (value > 0 && value <= 100) {
                    this._quality = value;
                }
            }
        }

        /// <summary>
        /// Write-only; subclasses read the stored screen through the protected field instead.
        /// </summary>
        public Screen Screen { set { this._screen = value; } }
    }
}
