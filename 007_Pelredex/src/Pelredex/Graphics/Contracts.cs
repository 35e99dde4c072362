namespace Pelredex.Graphics
{
    /// <summary>
    /// An element the client shows as a control and reports events for, under ControlId.
    /// </summary>
    public interface IControl
    {
        int ControlId { get; }
    }

    /// <summary>
    /// A row or column definition of a grid (see Definitions).
    /// </summary>
    public interface IGridDefinition
    {
    }

    /// <summary>
    /// A net of rows and columns whose cells have sizes and places.
    /// </summary>
    internal interface INet
    {
        int RowsCount { get; set; }
        int ColsCount { get; set; }
        Size Size { get; set; }
        Size this[int row, int col] { get; set; }
        Rect RectAt(int row, int col);
    }

    /// <summary>
    /// A share of the space a grid gives its rows or columns; by default one share.
    /// </summary>
    public sealed class RelativeDistance
    {
        public double Value { get; set; }

        public RelativeDistance()
            : this(1)
        {
        }

        public RelativeDistance(double value)
        {
            Value = value;
        }
    }
}
