/*
 * Lays out children in a grid of NumberOfColumns by NumberOfRows cells, stored row by row in one
 * list. Measure first measures the children that do not fill both axes with a zero size. Each
 * column's width and each row's height is the largest child outer size in it. Columns and rows
 * holding a FillParent child then share the room that is left, and those children are measured
 * again against their cell. Arrange walks the cells in the same order and aligns each child in its
 * cell. It reads the column and row sizes stored by Measure, so Measure must run first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelredex.GraphicsModel
{ 
    class GridModel : BaseModel
    {
        /// <summary>
        /// One shared placeholder, fixed-size on both axes, that ResetChildren puts in every cell;
        /// because all those cells hold this same instance, each Measure, Arrange and Position
        /// assignment made through one cell applies to all of them.
        /// </summary>
        internal static readonly BaseModel EmptyModel = new ContainerModel
        {
            HorizontalSizeComputing = PelredexSizeComputing.FixedSize,
            VerticalSizeComputing = PelredexSizeComputing.FixedSize
        };

        List<BaseModel> _children = new List<BaseModel>();
        /// <summary>
        /// Per-column widths and per-row heights computed in Measure and read by Arrange; both stay
        /// null until Measure has run.
        /// </summary>
        double[] _columnWidths;
        double[] _rowHeights;

        public ushort NumberOfColumns { get; set; }
        public ushort NumberOfRows { get; set; }
        
        internal void AddChild(BaseModel model)
        {
            _children.Add(model);
        }

        internal void RemoveChild(BaseModel model)
        {
            _children.Remove(model);
        }

        /// <summary>
        /// Inserts at findIndex, treating a negative index as 0; an index past Count goes to
        /// List.Insert, which throws ArgumentOutOfRangeException.
        /// </summary>
        public void AddChild(BaseModel model, int findIndex)
        {
            _children.Insert(findIndex < 0 ? 0 : findIndex, model);
        }

        internal void ResetChildren()
        {
            // Replaces the list, dropping all current children, and fills every cell with
            // EmptyModel; the cell count is read from NumberOfColumns and NumberOfRows, so set
            // them first.
            _children = new List<BaseModel>();
            for(var i = 0; i < NumberOfColumns * NumberOfRows; i ++)
            {
                AddChild(EmptyModel);
            }
        }

        internal BaseModel this[int column, int row]
        {
            get
            {
                // Cells are row-major: with 3 columns, column 1 of row 2 is index 7. The column is
                // not checked against NumberOfColumns, so column 4 of row 0 addresses index 4,
                // which is column 1 of row 1.
                return _children[row * NumberOfColumns + column];
            }
            set
            {
                _children[row * NumberOfColumns + column] = value;
            }
        }

        internal override void Measure(PelredexSize size)
        {
            var childsize = new PelredexSize(0.0, 0.0);
            _columnWidths = new double[NumberOfColumns];
            _rowHeights = new double[NumberOfRows];
            var colRespect = new bool[NumberOfColumns];
            var rowRespect = new bool[NumberOfRows];
            int column = 0;
            int row = 0;
            // Children are visited in cell order until NumberOfRows rows are full, and any further
            // children are ignored; a child filling both axes is skipped here because its size
            // depends on the cell.
            foreach (var child in _children)
            {
                if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent ||
                    child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                {
                    child.Measure(childsize);
                }
                if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent)
                {
                    var childWidth = child.Margin.Left + child.MeasuredSize.Width + child.Margin.Right;
                    if (childWidth > _columnWidths[column])
                        _columnWidths[column] = childWidth;
                }
                else
                {
                    // A FillParent child marks its column as one that shares leftover width; the
                    // column still keeps any width set by the other children in it.
                    colRespect[column] = true;

                }


                if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                {
                    var childHeight = child.Margin.Top + child.MeasuredSize.Height + child.Margin.Bottom;
                    if (childHeight > _rowHeights[row])
                        _rowHeights[row] = childHeight;
                }
                else
                {
                    rowRespect[row] = true;
                }

                // Column advances each child and wraps to the next row; a cell with no child adds
                // nothing, so a row with no children keeps height 0.
                column += 1;
                if (column == NumberOfColumns)
                {
                    column = 0;
                    row += 1;

                    if (row == NumberOfRows)
                        break;
                }
            }

            double width = 0.0;
            double height = 0.0;

            switch (HorizontalSizeComputing)
            {
                case PelredexSizeComputing.FixedSize:
                    width = Size.Width.Norm();
                    break;
                case PelredexSizeComputing.FillParent:
                    width = (size.Width - Margin.Left - Margin.Right).Norm();
                    break;
                case PelredexSizeComputing.WrapContent:
                    // A wrapped size uses the first-pass sizes, in which a flagged column counts
                    // only its non-filling children.
                    width = (_columnWidths.Sum() + Padding.Left + Padding.Right).Norm();
                    break;
            }
            switch (VerticalSizeComputing)
            {
                case PelredexSizeComputing.FixedSize:
                    height = Size.Height.Norm();
                    break;
                case PelredexSizeComputing.FillParent:
                    height = (size.Height - Margin.Top - Margin.Bottom).Norm();
                    break;
                case PelredexSizeComputing.WrapContent:
                    height = (_rowHeights.Sum() + Padding.Top + Padding.Bottom).Norm();
                    break;
            }

            //calc columns
            int num = colRespect.Sum(val => val ? 1 : 0);
            // Room for the flagged columns: the inner width minus every column that holds no
            // FillParent child.
            var avWidth = width - Padding.Left - Padding.Right;
            for (int i = 0; i < NumberOfColumns; i += 1)
            {
                if (!colRespect[i])
                    avWidth -= _columnWidths[i];
            }
            var any = false;
            // A flagged column whose content already reaches the equal share becomes fixed, and
            // its width is taken out of the room. The share is recomputed until a pass changes
            // nothing, the room is used up or no flagged column is left. Example: room 200 with
            // flagged columns of content width 150 and 20 gives a share of 100, which fixes the
            // first and leaves 50 for one column; 20 is below 50, so the loop ends.
            while (num > 0 && avWidth > 0 && !any)
            {
                var threshold = avWidth / num;
                any = true;
                for (int i = 0; i < NumberOfColumns; i += 1)
                {
                    if (colRespect[i] && _columnWidths[i] >= threshold)
                    {
                        any = false;
                        colRespect[i] = false;
                        num -= 1;
                        avWidth -= _columnWidths[i];
                    }
                }
            }
            // Each remaining flagged column gets the equal share, floored at 0, so a column still
            // flagged when the room is gone gets width 0; when no column is flagged the quotient
            // is not finite, but nothing reads it.
            var avail = System.Math.Max(0.0, avWidth / num);
            for (int i = 0; i < NumberOfColumns; i += 1)
            {
                if (colRespect[i])
                    _columnWidths[i] = avail;
            }

            //calc rows
            num = rowRespect.Sum(val => val ? 1 : 0);
            // Rows are distributed by the same rule as columns, using the inner height and the
            // rows that hold a FillParent child.
            var avHeight = height - Padding.Top - Padding.Bottom;
            for (int i = 0; i < NumberOfRows; i += 1)
            {
                if (!rowRespect[i])
                    avHeight -= _rowHeights[i];
            }
            any = false;
            while (num > 0 && avHeight > 0 && !any)
            {
                var threshold = avHeight/num;
                any = true;
                for (int i = 0; i < NumberOfRows; i += 1)
                {
                    if (rowRespect[i] && _rowHeights[i] >= threshold)
                    {
                        any = false;
                        rowRespect[i] = false;
                        num -= 1;
                        avHeight -= _rowHeights[i];
                    }
                }
            }
            avail = System.Math.Max(0.0, avHeight / num);
            for (int i = 0; i < NumberOfRows; i += 1)
            {
                if (rowRespect[i])
                    _rowHeights[i] = avail;
            }

            column = 0;
            row = 0;
            // Second pass: every child filling either axis is measured against its cell's column
            // width and row height, so a child filling one axis only is measured in both passes.
            foreach (var child in _children)
            {
                if (child.HorizontalSizeComputing == PelredexSizeComputing.FillParent ||
                    child.VerticalSizeComputing == PelredexSizeComputing.FillParent)
                {
                    child.Measure(new PelredexSize(_columnWidths[column], _rowHeights[row]));
                }
                column += 1;
                if (column == NumberOfColumns)
                {
                    column = 0;
                    row += 1;

                    if (row == NumberOfRows)
                        break;
                }
            }
            MeasuredSize = new PelredexSize(width, height);
        }

        internal override void Arrange()
        {
            int column = 0;
            int row = 0;

            // x and y are the top-left corner of the current cell, starting inside the padding; x
            // returns to Padding.Left at each new row, while y advances by the finished row's
            // height.
            double x = Padding.Left;
            double y = Padding.Top;
            foreach (var child in _children)
            {
                var asize = new PelredexSize(_columnWidths[column], _rowHeights[row]);
                child.Arrange();
                // Leftover room in the cell beyond the child's outer size: Center halves it, Left
                // or Top drops it, and any other alignment keeps it, which puts the child at the
                // far edge of the cell.
                var wd = (_columnWidths[column] - child.Margin.Left - child.MeasuredSize.Width - child.Margin.Right).Norm();
                var hg = (_rowHeights[row] - child.Margin.Top - child.MeasuredSize.Height - child.Margin.Bottom).Norm();

                switch (child.HorizontalAlignment)
                {
                    case PelredexHorizontalAlignment.Center:
                        wd /= 2;
                        break;
                    case PelredexHorizontalAlignment.Left:
                        wd = 0;
                        break;
                }
                switch (child.VerticalAlignment)
                {
                    case PelredexVerticalAlignment.Center:
                        hg /= 2;
                        break;
                    case PelredexVerticalAlignment.Top:
                        hg = 0;
                        break;
                }
                child.Position = new PelredexPoint(x + child.Margin.Left + wd, y + child.Margin.Top + hg);
                x += _columnWidths[column];

                column += 1;
                if (column == NumberOfColumns)
                {
                    column = 0;
                    x = Padding.Left;
                    y += _rowHeights[row];
                    row += 1;
                    if (row == NumberOfRows)
                        break;
                }
            }
        }
    }
}
