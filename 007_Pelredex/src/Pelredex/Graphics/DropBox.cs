/*
 * A drop-down list control that holds distinct string items, a selected index, a foreground brush,
 * a font and a click option. The ControlFlags bits record which optional properties were set.
 * Externalize writes the flags word and then only the flagged fields, in a fixed order, followed
 * by the item count and the items. Measure sizes the selected text plus padding. Clicked is raised
 * only for an event carrying this element's id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Pelredex.GraphicsModel;
using static System.Linq.EnumerableExtensions;
using static System.Xml.Linq.XElement;

namespace Pelredex.Graphics
{
	/// <summary>
	///   Represents a pop-up list box which displays a single selectable object and a number of additional
	///   selectable objects related to it.
	/// </summary>
	public sealed class DropBox : VisualElement, IControl
	{
		#region Public methods and fields

		public Brush Foreground
		{
			get { return _foreground; }
			
			set
			{
				// The redraw is requested even when null is assigned. Null resets the brush to
				// black and clears the flag, so no colour is externalized.
				SetRedraw(RedrawStrategy.This);

				if (value != null)
				{
					_foreground = value;
					_controlFlags |= ControlFlags.EFlagForegroundColor;
				}
				else
				{
					_foreground = new SolidColorBrush(Colors.Black);
					_controlFlags &= ~ControlFlags.EFlagForegroundColor;
				}
			}
		}

		public Font Font
		{
			get { return _font; }
			set
			{
				SetRedraw(RedrawStrategy.Full);
				_font = value;
				// Every assignment marks both family and style as set. Externalize then writes
				// both.
				_controlFlags |= ControlFlags.EFlagFontFamily | ControlFlags.EFlagFontStyle;
			}
		}

		/// <summary>
		/// Specifies whether the pop-up list displays when a user clicks the drop box.
		/// </summary>
		public bool Clickable
		{
			// Comparing against the mask works here because EFlagClickable is a single bit.
			get { return ((_controlFlags & ControlFlags.EFlagClickable) == ControlFlags.EFlagClickable); }
			set
			{
				if (value)
					_controlFlags |= ControlFlags.EFlagClickable;
				else
					_controlFlags &= ~ControlFlags.EFlagClickable;
			}
		}

		public List<string> ItemList { get; set; }

		public int Index
		{
			get { return _Index; }
			set
			{
				SetRedraw(RedrawStrategy.Full);
				// The value is not range-checked; Text handles out-of-range values.
				_Index = value;
				_controlFlags |= ControlFlags.EFlagInitialPosition;
			}
		}

		public string Text
		{
			get
			{
				var idx = Index;
				// An index outside the list gives an empty string. For example, Index 3 with two
				// items returns "".
				return idx >= 0 && idx < ItemList.Count ? ItemList.ElementAt(idx) : "";
			}
		}

		public int ControlId => ElementID;

		#endregion

		#region Events

		public event TypedEventHandler<DropBox, EventArgs> Clicked;

		protected sealed override void OnPelredexEventOverride(int elemId)
		{
			if (elemId == ElementID)
			{
				Clicked.Raise(this, EventArgs.Empty);
			}
		}

		protected override void OnScreenResizeEventOverride()
		{
		}

		#endregion

		#region Non-public

		internal DropBox.ControlFlags Flags => _controlFlags;

		/// <summary>
		/// Only the font-size bit is set by default. Externalize writes the size whether or not
		/// this bit is set.
		/// </summary>
		private ControlFlags _controlFlags = ControlFlags.EFlagFontSize;
		private Brush _foreground = new SolidColorBrush(Colors.Black);
		private Font _font;
		private int _Index = 0;

		public DropBox() // shouldn't be public
		{
			_model = new LeafModel(Measure);
		}

		protected override void Init()
		{
			base.Init();

			this.ItemList = new List<string>();
			// Setting Index turns on EFlagInitialPosition. The next line then resets the flags, so
			// after Init that bit is off again.
			this.Index = 0;
			_controlFlags = ControlFlags.EFlagFontSize;
		}

		public DropBox(XElement xElement, Screen screen)
		{
			// The model is created before Init so that loading can use it.
			_model = new LeafModel(Measure);
			Init(xElement, screen);
		}

		protected override Size MeasureCore(Size availableSize)
		{
			throw new System.NotImplementedException();
		}

		protected override Size ArrangeCore(Size finalSize)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// A zero width or height is treated as unbounded (Int32.MaxValue). Padding is resolved
		/// against the painter's physical size. For example, 4 left + 50 text width + 4 right gives
		/// a width of 58. Without a Painter the result is a default size.
		/// </summary>
		private PelredexSize Measure(PelredexSize size)
		{
			if (Painter != null)
			{
				var avSize = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);

				if (size.Width == 0)
					size = new PelredexSize(Int32.MaxValue, size.Height);

				if (size.Height == 0)
					size = new PelredexSize(size.Width, Int32.MaxValue);

				var txtSize = FontMetrics.Measure(Text, _font, new Size(size.Width, size.Height),
					new Size(avSize.Width, avSize.Height));

				return new PelredexSize(Padding.Left.GetAbsolute(avSize) + txtSize.Width + Padding.Right.GetAbsolute(avSize),
					Padding.Top.GetAbsolute(avSize) + txtSize.Height + Padding.Bottom.GetAbsolute(avSize));
			}
			return new PelredexSize();
		}

		internal override void Draw(IPainter painter)
		{
			if (this.StandardFlags.HasFlag(StandardFlags.EFlagBackground))
			{
				Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
			}
			// The background is filled first, then the painter is handed the whole control.
			painter.AddDropBox(this);
		}

		protected override void Init(XElement xElement, Screen screen)
		{
			base.Init(xElement, screen);

			Color c = LoadPropertyColor(xElement, "Foreground", null);
			// The foreground is only assigned when a colour was found, so the flag stays clear
			// otherwise. Font is always assigned here, so family and style are always flagged
			// after loading.
			if (c != null)
				this.Foreground = new SolidColorBrush(c);
			this.Font = new Font(
				new FontFamily(LoadPropertyString(xElement, "FontFamily", "Arial")),
				LoadPropertyBreadth(xElement, "FontSize", 12),
				LoadPropertyEnum(xElement, "FontStyle", FontStyle.Regular));
			this.Clickable = LoadPropertyBool(xElement, "Clickable", false);
			this.Index = LoadPropertyInt(xElement, "InitialPosition", 0);

			// Items are added in XML order, and repeated values are dropped by AddItem.
			foreach (XElement elem in xElement.Elements("Item"))
			{
				this.AddItem(elem.Value);
			}
		}

		/// <summary>
		/// A linear scan rejects an exact duplicate, so loading n items costs O(n²) comparisons.
		/// </summary>
		public void AddItem(string item)
		{
			bool flag = true;
			foreach (string t in this.ItemList)
			{
				if (t != item)
					continue;
				flag = false;
				break;
			}

			if (flag)
				ItemList.Add(item);
		}

		internal override void Externalize()
		{
			// The write order here is what the reader of the section sees. Adding or moving a
			// write changes the layout.
			Painter.NewSection(this, SectionCodes.KCmdDropBox);

			Painter.Add16((int) _controlFlags);
			if ((_controlFlags & ControlFlags.EFlagForegroundColor) == ControlFlags.EFlagForegroundColor)
			{
				Painter.AddBrush(Foreground);
			}
			if ((_controlFlags & ControlFlags.EFlagFontFamily) == ControlFlags.EFlagFontFamily)
				Painter.Add8(Font.Family);
			// The font size is always written, as one byte of the absolute size.
			Painter.Add8((int) Font.Size.GetAbsolute(new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight)));
			if ((_controlFlags & ControlFlags.EFlagFontStyle) == ControlFlags.EFlagFontStyle)
				Painter.Add8(Font.Style);
			if ((_controlFlags & ControlFlags.EFlagInitialPosition) == ControlFlags.EFlagInitialPosition)
				Painter.Add16(Index);

			// The count is written as 16 bits, followed by every item in list order.
			Painter.Add16(ItemList.Count);
			foreach (string i in ItemList)
			{
				Painter.AddString(i);
			}
		}

		/// <summary>
		/// These bit values go out as the 16-bit flags word.
		/// </summary>
		[Flags]
		internal enum ControlFlags
		{
			EFlagForegroundColor = 0x8000,
			EFlagFontFamily = 0x2000,
			EFlagFontSize = 0x1000,
			EFlagFontStyle = 0x800,

			EFlagClickable = 0x400,
			EFlagInitialPosition = 0x200,
		}
		#endregion
	}
}
