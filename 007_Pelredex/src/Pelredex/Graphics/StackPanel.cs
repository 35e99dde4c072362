/*
 * Lays children out in a line through a LinearLayoutModel, which also stores the Orientation.
 * Externalize writes a linear-layout section whose flag word has a single bit telling whether an
 * orientation byte follows, then the children one section down.
 */
using System.Dynamic;
using System.Xml.Linq;

namespace Pelredex.Graphics
{
    public sealed class StackPanel : AbstractPanel
    {        
        protected override Size MeasureOverride(Size availableSize) { throw new System.NotSupportedException(); }
        protected override Size ArrangeOverride(Size finalSize) { throw new System.NotSupportedException(); }

        #region private

        [System.Flags]
        enum ControlFlags
        {
            //external stack panel flags
            EFlagOrientation    = 0x8000, //bit 15            
        };

        #endregion

        ControlFlags _controlFlags;

        #region ctor

        public StackPanel(System.Xml.Linq.XElement xElement, Screen screen)
        {
            _model = new GraphicsModel.LinearLayoutModel();

            Init(xElement, screen);
        }

        protected override void Init(System.Xml.Linq.XElement xElement, Screen screen)
        {
            base.Init(xElement, screen);

            Orientation = LoadPropertyEnum<Orientation>(xElement, "Orientation", Orientation.Vertical);
        }

        #endregion

        #region abstract overrides

        /// <summary>
        /// Adding or removing an element keeps its model in step with the linear layout model.
        /// </summary>
        internal override void OnElementAdded(VisualElement element)
        {
            ((GraphicsModel.LinearLayoutModel)this._model).AddChild(element._model);
        }
        internal override void OnElementRemoved(VisualElement element)
        {
            ((GraphicsModel.LinearLayoutModel)this._model).RemoveChild(element._model);
        }

        #endregion

        #region properties

        public Orientation Orientation
        {
            // Any model orientation other than Horizontal reads as Vertical.
            get { return (((GraphicsModel.LinearLayoutModel)_model).Orientation == GraphicsModel.PelredexOrientation.Horizontal) ? Orientation.Horizontal : Orientation.Vertical; }
            set
            {
                // Every assignment sets the flag, even one to the default, so the orientation byte
                // is serialized from then on. The XML constructor always assigns it, with Vertical
                // as the default.
                _controlFlags |= ControlFlags.EFlagOrientation;
                SetRedraw(RedrawStrategy.Full);
                if (value == Orientation.Vertical)
                    ((GraphicsModel.LinearLayoutModel)_model).Orientation = GraphicsModel.PelredexOrientation.Vertical;
                else
                    ((GraphicsModel.LinearLayoutModel)_model).Orientation = GraphicsModel.PelredexOrientation.Horizontal;
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Orientation is not assigned here, so the flag stays clear until the property is set.
        /// </summary>
        public StackPanel()
        {
            _model = new GraphicsModel.LinearLayoutModel();
        }

        #endregion

        protected override void Init()
        {
            base.Init();

            // After this the flag word is empty until Orientation is assigned.
            _controlFlags = 0;
            //EFlagOrientation this is a mandatory parameter no Initial value needed
        }

        internal override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdLinearLayout);

            Painter.Add16((int)_controlFlags);
            // A reader sees the flag word, then the orientation byte only when bit 15 is set.
            if ((_controlFlags & ControlFlags.EFlagOrientation) == ControlFlags.EFlagOrientation)
                Painter.Add8((int)Orientation);

            //cycle attributes            
            Painter.SectionDown();

            //cycle childs
            foreach (var ch in Children)
                ch.Externalize();

            Painter.SectionUp();
        }

    }
}
