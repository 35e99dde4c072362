/*
 * Gives a visual element a single child, held in Content, and passes lookups, parent updates,
 * events and screen-resize notifications from the container down to that child. The XML
 * constructor loads only the first nested element as the child, through VisualElement.Load. The
 * Content setter keeps the element tree and the ContainerModel tree in step, so both always point
 * at the same child.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Pelredex.Graphics;
using Pelredex.Graphics.Exceptions;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
  // ContainerControl - is base class for all controls 
  // that could contain one Child. 
  public abstract class AbstractContainer : VisualElement
  {
    private VisualElement _content;

    /// <summary>
    /// Checks this element's own id first, then the base lookup, then searches recursively through
    /// the child. It returns the first match, or null when the id is found nowhere below.
    /// </summary>
    internal override UIElement GetElement(int elementId)
    {
      if (this.ElementID == elementId)
      {
        return this;
      }

      UIElement ret = base.GetElement(elementId);

      if (ret == null && this.Content != null)
        ret = this.Content.GetElement(elementId);
      return ret;
    }

    /// <summary>
    /// Searches only below this container: the child is compared by exact, case-sensitive name,
    /// then the child's own descendants are searched. The container's own name is never compared.
    /// </summary>
    public override VisualElement GetChildByName(string name)
    {
      if (_content == null)
        return null;

      if (_content.Name == name)
        return _content;

      VisualElement res = _content.GetChildByName(name);
      if (res != null)
        return res;

      return null;
    }

    internal override void UpdateParent(bool attached)
    {
      // The child is updated after this element, so a whole subtree is attached or detached in one
      // call.
      base.UpdateParent(attached);
      if (_content != null)
        _content.UpdateParent(attached);
    }

    protected AbstractContainer(XElement xElement, Screen screen)
    {
      _model = new ContainerModel();
      Init(xElement, screen);
    }

    protected override void Init(XElement xElement, Screen screen)
    {
      base.Init(xElement, screen);
      if (xElement.HasElements)
      {
        // Only the first nested element is loaded; any further ones are ignored.
        XElement content = xElement.Elements().First();
        Content = Load(screen, content);
      }
    }

    protected AbstractContainer()
    {
      _model = new ContainerModel();
    }

    public VisualElement Content
    {
      get { return _content; }
      set
      {
        // A full redraw is requested before the parent check, so it happens even when the
        // assignment throws. Assigning the current content again also throws, because its Parent
        // is already this container.
        SetRedraw(RedrawStrategy.Full);
        //force full
        if (value != null
            && value.Parent != null)
          throw new MultipleParentsNotAllowedException("Every UIElement should have the only visual parent");
        // The old child is detached before the new one is attached, so at no point do two children
        // point at this container.
        if (_content != null)
          _content.Parent = null;
        _content = value;
        if (value != null)
        {
          value.Parent = this;
          // Wrapping is only ever pushed down as true; a container that does not wrap leaves the
          // child's own setting unchanged.
          if (WrapContent == true)
          {
            value.WrapContent = true;
          }
          (_model as ContainerModel).Content = value._model;
        }
        else
        {
          (_model as ContainerModel).Content = null;
        }
      }
    }

    #region IPelredexEvent
    /// <summary>
    /// Runs this element's handler first, then forwards the id to the child, so the id travels down
    /// through nested containers. The method is sealed, so containers react through
    /// OnPelredexEventOverride instead.
    /// </summary>
    internal sealed override void OnPelredexEvent(int elemId)
    {
      base.OnPelredexEvent(elemId);
      if (Content.IsNotNull()) Content.OnPelredexEvent(elemId);
    }

    #endregion

    #region IOnScreenResizeEvent
    internal sealed override void OnScreenResizeEvent()
    {
      base.OnScreenResizeEvent();
      if (Content.IsNotNull()) Content.OnScreenResizeEvent();
    }
    #endregion;

  }


}
