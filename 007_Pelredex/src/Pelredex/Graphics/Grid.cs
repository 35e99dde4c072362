/*
 * Lays out a fixed rows-by-columns block of child elements. They are stored in a 2D array indexed
 * [row, col], while the public indexer takes (col, row), and each cell's model is mirrored into a
 * GridModel. Loading from XML fills cells row by row and stops once the grid is full. Externalize
 * writes the flags and both counts, then every cell in row-major order inside a nested section,
 * using an empty cell where a slot is null. Events, lookups and drawing skip null cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pelredex.GraphicsModel;
using static System.Linq.EnumerableExtensions;
using static System.Xml.Linq.XElement;

namespace Pelredex.Graphics
{
	public sealed class Grid : VisualElement
	{
		#region Public methods and fields

		public int RowsCount
		{
			get { return (_model as GridModel).NumberOfRows; }
			private set { (_model as GridModel).NumberOfRows = (ushort) value; }
		}

		public int ColumnsCount
		{
			get { return (_model as GridModel).NumberOfColumns; }
			private set { (_model as GridModel).NumberOfColumns = (ushort) value; }
		}

		internal IEnumerable<VisualElement> Children
		{
			get { return _children.Cast<VisualElement>(); }
		}

		/// <summary>
		/// Gets or sets cell at the defined position.
		/// </summary>
		public VisualElement this[int col, int row]
		{
			// The indexer takes (col, row) but the array is [row, col], so the arguments are
			// swapped on access.
			get { return _children[row, col]; }
			set
			{
				// An element that already has a parent is rejected before anything changes. This
				// includes the element already placed in this very cell.
				if (value.IsNotNull() && value.Parent.IsNotNull())
					throw new InvalidOperationException("Every UIElement should have the only visual parent");

				SetRedraw(RedrawStrategy.Full);

				// The previous occupant is detached before it is replaced.
				if (_children[row, col] != null)
					_children[row, col].Parent = null;
				_children[row, col] = value;
				if (value != null)
				{
					(_model as GridModel)[col, row] = value._model;
					value.Parent = this;
					// WrapContent is only copied when set, so placing a child never clears it.
					if (WrapContent) value.WrapContent = true;
				}
				else
				{
					(_model as GridModel)[col, row] = GridModel.EmptyModel;
				}
			}
		}

		#endregion

		#region Non-public

		private int _controlFlags;
		/// <summary>
		/// Indexed [row, col] with the bounds taken from RowsCount and ColumnsCount.
		/// </summary>
		private VisualElement[,] _children;
		/// <summary>
		/// Given this grid as its parent so it can be externalized in place of null cells.
		/// </summary>
		private readonly Cell _emptyCell = new Cell();

		protected override Size MeasureCore(Size availableSize)
		{
			throw new System.NotImplementedException();
		}

		protected override Size ArrangeCore(Size finalSize)
		{
			throw new System.NotImplementedException();
		}

		public Grid(XElement xElement, Screen screen)
		{
			_model = new GridModel();
			Init(xElement, screen);
			(_model as GridModel).ResetChildren();

			// Cells are filled left to right, then move down a row. For example, with 2 columns, 2
			// rows and 5 XML children, the cells (0,0), (1,0), (0,1) and (1,1) are filled. Row
			// then reaches 2, the loop breaks, and the fifth child is never loaded.
			int row = 0, column = 0;
			foreach (XElement child in xElement.Elements())
			{
				this[column, row] = Load(screen, child);
				column++;

				if (column == ColumnsCount)
				{
					column = 0;
					row++;
					if (row == RowsCount)
						break;
				}
			}
		}

		protected override void Init(XElement xElement, Screen screen)
		{
			base.Init(xElement, screen);
			ColumnsCount = LoadPropertyInt(xElement, "NumberOfColumns", 1);
			RowsCount = LoadPropertyInt(xElement, "NumberOfRows", 1);
			// The array is sized from the counts just read, which default to 1 by 1.
			_children = new VisualElement[RowsCount, ColumnsCount];
			_emptyCell.Parent = this;
		}

		public override VisualElement GetChildByName(string name)
		{
			// A foreach over a 2D array walks it row by row. The search is depth-first, and the
			// first match wins.
			foreach (var child in _children)
			{
				if (child == null) continue;
				if (child.Name == name)	return child;
				var found = child.GetChildByName(name);
				if (found != null) return found;
			}
			return null;
		}

		internal override void UpdateParent(bool attached)
		{
			base.UpdateParent(attached);
			Children.Where(ch => ch != null).ForEach(ch => ch.UpdateParent(attached));
		}

		internal override void Draw(IPainter painter)
		{
			if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
			{
				Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
			}
			Children.Where(ch => ch != null).ForEach(ch => ch.Draw(painter));
		}

		/// <summary>
		/// Note the order: columns first, then rows, matching the indexer.
		/// </summary>
		public Grid(int columnsCount, int rowsCount)
		{
			_model = new GridModel();
			(_model as GridModel).NumberOfColumns = (ushort) columnsCount;
			(_model as GridModel).NumberOfRows = (ushort) rowsCount;
			_children = new VisualElement[rowsCount, columnsCount];
			(_model as GridModel).ResetChildren();
			_emptyCell.Parent = this;
		}

		protected override void Init()
		{
			base.Init();
			// Both the grid-size and child-definition bits are marked in the flags word written by
			// Externalize.
			_controlFlags = (int) (ControlFlags.EFlagChildDef | ControlFlags.EFlagGridSize);
		}

		internal override void Externalize()
		{
			Painter.NewSection(this, SectionCodes.KCmdGrid);

			Painter.Add16(_controlFlags);
			// Both counts are written as single bytes.
			Painter.Add8(ColumnsCount);
			Painter.Add8(RowsCount);

			Painter.SectionDown();
			// Row-major order, the same order used when loading from XML. Null cells still take a
			// slot through _emptyCell.
			for (var row = 0; row < RowsCount; row++)
				for (var col = 0; col < ColumnsCount; col++)
				{
					if (this[col, row] == null)
						_emptyCell.Externalize();
					else
						this[col, row].Externalize();
				}
			Painter.SectionUp();
		}

		internal override void OnPelredexEvent(int elemId)
		{
			base.OnPelredexEvent(elemId);
			Children.Where(c => c != null).ForEach(c => c.OnPelredexEvent(elemId));
		}

		internal override void OnScreenResizeEvent()
		{
			base.OnScreenResizeEvent();
			Children.Where(c => c != null).ForEach(c => c.OnScreenResizeEvent());
		}

		internal sealed override VisualElement FromID(int elemId)
		{
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (var elem in this.Children)
			{
				if (elem == null) continue;
				var ret = elem.FromID(elemId);
				if (ret != null) return ret;
			}

			return null;
		}

		internal sealed override int ToID(VisualElement elem)
		{	
			foreach (var e in this.Children)
			{
				if (e == null) continue;
				var ret = e.ToID(elem);
				if (ret != -1)
					return ret;
			}
			return -1;
		}

		/// <summary>
		/// Each cell is checked only while no match has been found yet. The break ends only the
		/// inner column loop.
		/// </summary>
		internal override UIElement GetElement(int elementId)
		{
			var ret = base.GetElement(elementId);

			VisualElement elem;
			for (var row = _children.GetLowerBound(0); row <= _children.GetUpperBound(0); ++row)
				for (var col = _children.GetLowerBound(1); col <= _children.GetUpperBound(1); ++col)
					if ((elem = _children[row, col]) != null)
					{
						if (ret != null) break;
						ret = elem.GetElement(elementId);
					}

			return ret;
		}

		[Flags]
		private enum ControlFlags
		{
			EFlagGridSize = 0x8000, EFlagChildDef = 0x4000
		}

		#endregion
	}
}
