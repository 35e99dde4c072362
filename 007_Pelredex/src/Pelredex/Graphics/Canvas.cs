/*
 * Holds child elements paired with a point in an observable list. As items are added or removed,
 * it sets or clears each element's parent. An add also requests a full redraw, while a removal
 * requests none. Element events are forwarded to each item's element, and measuring and arranging
 * both return an empty size.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Pelredex.Graphics
{
	/// <summary>
	///   Fixes elements at specified position. Not fully implemented, therefore, obsolete.
	/// </summary>
	[Obsolete("Class is not implemented")]
	public sealed class Canvas : VisualElement
	{
		public readonly ObservableCollection<CanvasItem> Children = new ObservableCollection<CanvasItem>();

		public Canvas()
		{
			// Subscribed in the constructor, so every change made to the public Children list
			// reaches the handler.
			Children.CollectionChanged += OnChildrenCollectionChanged;
		}

		internal override void Draw(IPainter painter)
		{
			throw new NotImplementedException();
		}

		protected override Size MeasureCore(Size availableSize)
		{
			return Size.Empty;
		}

		protected override Size ArrangeCore(Size finalSize)
		{
			return Size.Empty;
		}

		internal override void Externalize()
		{
			throw new NotImplementedException();
		}

		internal override void OnPelredexEvent(int elemId)
		{
			base.OnPelredexEvent(elemId);
			foreach (var c in Children)
			{
				c.Element.OnPelredexEvent(elemId);
			}
		}

		private void OnChildrenCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Each item is unwrapped to its element before the single-parent check. The parent is
			// assigned only after the check passes.
			foreach (var elem in from CanvasItem item in e.NewItems.EmptyIfDefault() select item.Element)
			{
				if (elem.Parent != null)
					throw new Exceptions.MultipleParentsNotAllowedException(
						"Every UIElement should have the only visual parent");
				SetRedraw(RedrawStrategy.Full);
				elem.Parent = this;
			}
			// A removal clears Parent but, unlike an add, does not request a redraw.
			e.OldItems.EmptyIfDefault().Cast<CanvasItem>().Select(i => i.Element).ForEach(uie =>
			{
				uie.Parent = null;
			});
		}
	}
}
