/*
 * Implements a clickable container that wraps a single `Content` element. Drawing registers the
 * area with the painter and then draws the child. Externalizing writes a section with an empty
 * flag word and nests the child's section one level down. An event carrying this element's id
 * raises `Clicked`.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace Pelredex.Graphics
{
    public class SelectableArea : AbstractContainer, IControl
    {
        protected override Size MeasureCore(Size availableSize) { throw new System.NotSupportedException(); }
        protected override Size ArrangeCore(Size finalSize) { throw new System.NotSupportedException(); }

        /// <summary>
        /// Gets the control id.
        /// </summary>
        /// <value>
        /// The control id.
        /// </value>
        public int ControlId
        {
            get { return ElementID; }
        }

        public SelectableArea()
        {
        }

        protected override void Init()
        {
            base.Init();
        }

        #region From Xml
        public SelectableArea(XElement xElement, Screen screen)
        {
            Init(xElement, screen);
        }

        #endregion


        internal override void Draw(IPainter painter)
        {
            // draw background (if any)
            if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
            {
                Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));
            }

            // The area is registered before the child draws, so the child is added after it and
            // inside it.
            painter.AddSelectable(this);
            if (Content != null)
            {
                ((VisualElement)Content).Draw(painter);
            }
        }

        internal sealed override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdSelectable);
            // This control has no optional fields, so its flag word is always 0.
            Painter.Add16((int)0);
            if (Content.IsNotNull())
            {
                // `SectionDown` and `SectionUp` bracket the child so that its section is nested
                // under this one. The matching `SectionUp` returns the painter to this level for
                // the elements that follow.
                Painter.SectionDown();
                Content.Externalize();
                Painter.SectionUp();
            }
        }

        protected sealed override void OnPelredexEventOverride(int elemId)
        {
            if (elemId == ElementID)
            {
                Clicked.Raise(this, EventArgs.Empty);
            }
        }

        #region Implemented interface abstract Members

        protected sealed override void OnScreenResizeEventOverride()
        {
            // nothing to do
        }

        #endregion

        #region Implementation

        public event TypedEventHandler<SelectableArea, EventArgs> Clicked;
        #endregion

        /// <summary>
        /// Only this element's own id matches. The child's id is not looked up here.
        /// </summary>
        internal sealed override VisualElement FromID(int elemId)
        {
            return (elemId == ElementID) ? this : null;
        }

        internal sealed override int ToID(VisualElement elem)
        {
            return (elem == this) ? ElementID : -1;
        }
    }
}
