/*
 * Keeps an ordered, observable list of child elements. A change handler, hooked up in Init, keeps
 * each child's parent link, wrap flags and the redraw request in step with that list. Derived
 * panels supply layout through MeasureOverride and ArrangeOverride, and get
 * OnElementAdded/OnElementRemoved calls from the handler. Element events, screen resizes, lookups,
 * parent updates and drawing are passed to the children in list order. For the lookups, the first
 * child that returns a match wins.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Pelredex.Graphics
{
	public abstract class AbstractPanel : VisualElement
	{
		#region Public methods and fields

		public Collection<VisualElement> Children => _children;

		/// <summary>
		///   Replace child element.
		/// </summary>
		/// <param name="oldChild">Child.</param>
		/// <param name="newChild">The new child.</param>
		/// <returns>True if operation is performed.</returns>
		public bool ReplaceChild(VisualElement oldChild, VisualElement newChild)
		{
			// The index is read before Remove because the position is gone afterwards. When
			// oldChild is absent, idx is -1, but Remove returns false, so Insert is never reached.
			int idx = _children.IndexOf(oldChild);
			bool res = _children.Remove(oldChild);
			if (res) {
				_children.Insert(idx, newChild);
			}
			return res;
		}

		/// <summary>
		///   Replace child element.
		/// </summary>
		/// <param name="indx">Child index.</param>
		/// <param name="newChild">The new child.</param>
		public void ReplaceChild(int indx, VisualElement newChild)
		{
			// RemoveAt and Insert raise two separate change notifications. The old child loses its
			// parent first. If newChild already has a parent, the handler throws after the old
			// child has already been removed.
			_children.RemoveAt(indx);
			_children.Insert(indx, newChild);
		}

		#endregion

		#region Non-public

		private readonly ObservableCollection<VisualElement> _children = new ObservableCollection<VisualElement>();

		protected AbstractPanel()
		{}

		protected override void Init()
		{
			base.Init();
			// The handler is attached here rather than in the constructor. Changes to _children
			// made before Init therefore set no Parent and call no OnElementAdded.
			_children.CollectionChanged += OnChildrenCollectionChanged;
		}

		/// <summary>
		/// Sealed so that derived panels plug into layout only through MeasureOverride and
		/// ArrangeOverride.
		/// </summary>
		protected sealed override Size MeasureCore(Size availableSize) => MeasureOverride(availableSize);
		protected sealed override Size ArrangeCore(Size finalSize) => ArrangeOverride(finalSize);
		internal abstract void OnElementAdded(VisualElement element);
		internal abstract void OnElementRemoved(VisualElement element);

		protected abstract Size MeasureOverride(Size availableSize);
		protected abstract Size ArrangeOverride(Size finalSize);

		internal sealed override void OnPelredexEvent(int elemId)
		{
			base.OnPelredexEvent(elemId);
			foreach (var c in Children)
				c.OnPelredexEvent(elemId);
		}

		internal sealed override void OnScreenResizeEvent()
		{
			base.OnScreenResizeEvent();
			foreach (var c in Children)
			{
				c.OnScreenResizeEvent();
			}
		}

		/// <summary>
		/// The panel itself is checked first. The break is tested before each child call, so after
		/// a hit the later children are not queried.
		/// </summary>
		internal override UIElement GetElement(int elementId)
		{
			var ret = base.GetElement(elementId);

			foreach (var child in _children)
			{
				if (ret != null) break;
				ret = child.GetElement(elementId);
			}
			return ret;
		}

		internal sealed override VisualElement FromID(int elemId)
		{
			// The query is lazy, so the first non-null child result returns at once. Only the
			// children are searched here, not the panel itself.
			foreach (var ret in from elem in Children
				let ret = elem.FromID(elemId)
				where ret != null
				select ret)
				return ret;
			return null;
		}

		internal sealed override int ToID(VisualElement elem)
		{
			// Same lazy first-match search as FromID, using -1 as the "not found" value.
			foreach (var ret in from e in Children
				let ret = e.ToID(elem)
				where ret != -1
				select ret)
				return ret;
			return -1;
		}

		internal override void UpdateParent(bool attached)
		{
			base.UpdateParent(attached);
			_children.ForEach(ch => ch.UpdateParent(attached));
		}

		/// <summary>
		/// Searches depth-first in list order. The whole subtree of an earlier child is searched
		/// before a later sibling's own name is checked. For example, if child A has a descendant
		/// named "x" and the next child B is itself named "x", A's descendant is returned.
		/// </summary>
		public override VisualElement GetChildByName(string name)
		{
			foreach (var child in _children)
			{
				if (child == null) continue;
				if (child.Name == name) return child;
				var found = child.GetChildByName(name);
				if (found != null) return found;
			}

			return null;
		}

		protected override void Init(XElement xElement, Screen screen)
		{
			base.Init(xElement, screen);
			// Each nested XML element becomes one child through Load. It is added in document
			// order, so it lands in the same order in Children.
			foreach(var child in xElement.Elements())
				Children.Add(Load(screen, child));
		}

		internal override void Draw(IPainter painter)
		{
			// The background fills the measured size before the children draw, so the children
			// paint over it.
			if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
			{
				Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
			}
			Children.ForEach(ch => ch.Draw(painter));
		}

		private void OnChildrenCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			foreach (var elem in from VisualElement elem in e.NewItems.EmptyIfDefault() select elem)
			{
				// The parent check happens before assignment, so an element owned elsewhere makes
				// the add fail. Wrap flags are only copied when set, so adding a child never
				// clears them.
				if (elem.Parent != null)
					throw new Exceptions.MultipleParentsNotAllowedException(
						"Every UIElement should have the only visual parent");
				SetRedraw(RedrawStrategy.Parent);
				elem.Parent = this;
				if (WrapContentH) elem.WrapContentH = true;
				if (WrapContentV) elem.WrapContentV = true;
				OnElementAdded(elem);
			}
			// For a replace notification, the new items are handled above, before the old items
			// here. The old item's Parent is cleared before OnElementRemoved sees it.
			e.OldItems.EmptyIfDefault().Cast<VisualElement>().ForEach(uie =>
			{
				uie.Parent = null;
				OnElementRemoved(uie);
				SetRedraw(RedrawStrategy.Parent);
			});
		}

		internal sealed override void SetWrapContentHOverride(bool flagValue)
		{
			// Unlike adding a child, this writes the value to every child, so false is propagated
			// as well.
			Children.ForEach(elem => elem.WrapContentH = flagValue);
		}

		internal sealed override void SetWrapContentVOverride(bool flagValue)
		{
			Children.ForEach(elem => elem.WrapContentV = flagValue);
		}
		#endregion
	}
}
