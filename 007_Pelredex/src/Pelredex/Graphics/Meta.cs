/*
 * A generic base holding a read-only element plus data. CanvasItem pairs a visual element with its
 * canvas point.
 */
using System.Windows;

namespace Pelredex.Graphics
{
	public abstract class Meta<TE, TD>
	{
		protected readonly TE _elem;
		protected readonly TD Data;

		protected Meta(TE elem, TD data)
		{
			_elem = elem;
			Data = data;
		}
	}

	public sealed class CanvasItem : Meta<VisualElement, Point>
	{
		public VisualElement Element => _elem;
		public Point Point => Data;

		public CanvasItem(VisualElement elem, Point point): base(elem, point)
		{}
	}
}
