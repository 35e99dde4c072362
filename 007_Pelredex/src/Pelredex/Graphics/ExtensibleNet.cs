using System.Linq;

namespace Pelredex.Graphics
{
	/// <summary>
	///   Structure of cells of regular net of extensible rectangles.
	/// </summary>
	/// <remarks>Allows to calculate exact sizes of all elements in a grid painless.</remarks>
	internal sealed class ExtensibleNet: INet
	{
		public int RowsCount { get; set; }
		public int ColsCount { get; set; }
		public Size ActualSize => new Size(_widths.Sum(), _heights.Sum());

		public Size Size
		{
			get { return ActualSize; }
			// The size follows from the cells, so assignments here are ignored.
			set {}
		}

		public Size this[int row, int col]
		{
			get { return new Size(_widths[col], _heights[row]); }
			set
			{
				// The largest size wins; e.g. widths 30 then 20 leave the column at 30.
				_widths[col] = System.Math.Max(_widths[col], value.Width);
				_heights[row] = System.Math.Max(_heights[row], value.Height);
			}
		}

		public Rect RectAt(int row, int col)
		{
			// Offsets are sums of the earlier columns and rows, e.g. widths {10, 20} put column 2
			// at x = 30.
			double Sum(double[] arr, int count) => arr.Take(count).Sum();

			var point = new Point(Sum(_widths, col), Sum(_heights, row));
			return new Rect(point, this[row, col]);
		}
		private readonly double[] _widths;
		private readonly double[] _heights;

		public ExtensibleNet(int rows, int cols)
		{
			RowsCount = rows;
			ColsCount = cols;
			_widths = new double[cols];
			_heights = new double[rows];
		}
	}
}
