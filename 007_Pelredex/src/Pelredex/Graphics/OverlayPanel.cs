/*
 * A panel whose children sit in an AbsoluteLayoutModel: adding or removing an element adds or
 * removes its model there. Externalize writes an absolute-layout section followed by the children
 * one section down. The measure and arrange overrides are not supported, because layout runs
 * through the model.
 */
using System.Xml.Linq;

namespace Pelredex.Graphics
{
    public sealed class OverlayPanel : AbstractPanel
    { 
        protected override Size MeasureOverride(Size availableSize) { throw new System.NotSupportedException(); }
        protected override Size ArrangeOverride(Size finalSize) { throw new System.NotSupportedException(); }

        #region ctor

        public OverlayPanel(System.Xml.Linq.XElement xElement, Screen screen)
        {
            _model = new GraphicsModel.AbsoluteLayoutModel();
            
            Init(xElement, screen);
        }

        protected override void Init(XElement xElement, Screen screen)
        {
            base.Init(xElement, screen);
        }

        public OverlayPanel()
        {
            _model = new GraphicsModel.AbsoluteLayoutModel();
        }

        #endregion
       
        #region abstract overrides

        internal override void OnElementAdded(VisualElement element)
        {
            ((GraphicsModel.AbsoluteLayoutModel)this._model).AddChild(element._model);
        }
        internal override void OnElementRemoved(VisualElement element)
        {
            ((GraphicsModel.AbsoluteLayoutModel)this._model).RemoveChild(element._model);
        }

        #endregion

        internal override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdAbsoluteLayout);

            // This panel defines no flags, so its 16-bit flag word is always 0.
            Painter.Add16(0);

            //cycle attributes            
            Painter.SectionDown();
            
            //cycle childs
            foreach (var ch in Children)
                ch.Externalize();
            
            Painter.SectionUp();
        }

    }
}
