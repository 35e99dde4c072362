/*
 * A clickable list container. Children are kept in a ListModel, and as each is added it is made to
 * wrap its content along the list axis. Drawing hands the whole box to the painter's AddListBox
 * instead of drawing the children here. Externalize writes a flag word whose bits announce which
 * optional fields follow, then the children nested one section down. A Pelredex event addressed to
 * this element's ID raises Clicked with the current Focus value.
 */
using System;
using System.Drawing;
using System.Xml.Linq;

using Command = System.Int32;

namespace Pelredex.Graphics
{
    public sealed class ListBox : CustomPanel, IControl
    {
        protected override Size MeasureOverride(Size availableSize) { throw new System.NotSupportedException(); }
        protected override Size ArrangeOverride(Size finalSize) { throw new System.NotSupportedException(); }

        #region private

        /// <summary>
        /// Bits of the 16-bit flag word sent by Externalize. The Orientation, ScrollDirection,
        /// BufSize and Focus setters only ever set their bit, so once one of these values is
        /// assigned it is always serialized. Clickable, Expandable and Separator set or clear their
        /// bits.
        /// </summary>
        [Flags]
        internal enum ControlFlags
        {
            //external listbox flags

            EFlagExpandable = 0x8000,          //bit 15
            EFlagClickable = 0x4000,           //bit 14
            EFlagOrientation = 0x2000,         //bit 13
            EFlagScrollDirection = 0x1000,     //bit 12
            EFlagBufSize = 0x0800,             //bit 11
            EFlagInitialFocus = 0x0400,        //bit 10
            EFlagSeparator = 0x0200,           //bit 9
            EFlagExtSeparator = 0x0100,        //bit 8
        };

        #endregion

        ControlFlags _controlFlags;
        /// <summary>
        /// Expandable and Separator hold their value in these fields as well as in the flag word,
        /// and their setters keep the two in step.
        /// </summary>
        bool _expandable;
        bool _separator;

        Direction _scrollDirection;

        int _bufsize;
        int _Focus;

        #region ctor

        public ListBox()
        {
            _model = new GraphicsModel.ListModel();
        }

        protected override void Init()
        {
            base.Init();
        }

        public ListBox(XElement xElement, Screen screen)
        {
            _model = new GraphicsModel.ListModel();
            Init(xElement, screen);
        }

        /// <summary>
        /// From XML only Clickable (default false) and Orientation (default Vertical) are read.
        /// Assigning Orientation sets EFlagOrientation, so a list loaded from XML always serializes
        /// its orientation.
        /// </summary>
        protected override void Init(System.Xml.Linq.XElement xElement, Screen screen)
        {
            base.Init(xElement, screen);

            Clickable = LoadPropertyBool(xElement, "Clickable", false);
            Orientation = LoadPropertyEnum<Orientation>(xElement, "Orientation", Orientation.Vertical);
        }

        #endregion

        #region Flags

        internal ControlFlags Flags
        {
            get { return _controlFlags; }
        }

        #endregion

        #region properties

        
        public bool Expandable
        {
            get
            {
                return _expandable;
            }
            set
            {
                _expandable = value;

                if (_expandable)
                    _controlFlags |= ControlFlags.EFlagExpandable;
                else
                    _controlFlags &= ~ControlFlags.EFlagExpandable;
            }
        }

        public bool Clickable
        {
            get { return (_controlFlags & ControlFlags.EFlagClickable) == ControlFlags.EFlagClickable; }
            set
            {
                if (value)
                    _controlFlags |= ControlFlags.EFlagClickable;
                else
                    _controlFlags &= ~ControlFlags.EFlagClickable;
            }
        }

        public bool Separator
        {
            get
            {
                return _separator;
            }

            set
            {
                _separator = value;
                if (_separator)
                    _controlFlags |= ControlFlags.EFlagSeparator;
                else
                    _controlFlags &= ~ControlFlags.EFlagSeparator;
            }
        }

        public Orientation Orientation
        {
            // Orientation is stored in the ListModel, not in a field: a model orientation of
            // Vertical reads as Vertical, and anything else reads as Horizontal.
            get { return (((GraphicsModel.ListModel)_model).Orientation == GraphicsModel.PelredexOrientation.Vertical) ? Orientation.Vertical : Orientation.Horizontal; }
            set
            {
                SetRedraw(RedrawStrategy.Full);
                ((GraphicsModel.ListModel)_model).Orientation = (value == Orientation.Vertical) ? GraphicsModel.PelredexOrientation.Vertical : GraphicsModel.PelredexOrientation.Horizontal;
                _controlFlags |= ControlFlags.EFlagOrientation;
            }
        }


        public Direction ScrollDirection
        {
            get
            {
                return _scrollDirection;
            }

            set
            {
                SetRedraw(RedrawStrategy.Full);
                _scrollDirection = value;
                _controlFlags |= ControlFlags.EFlagScrollDirection;
            }
        }

        public int BufSize
        {
            get { return _bufsize; }
            set
            {
                SetRedraw(RedrawStrategy.Full);
                _bufsize = value;
                _controlFlags |= ControlFlags.EFlagBufSize;
            }
        }

        public int Focus
        {
            get
            {
                return _Focus;
            }
            set
            {
                SetRedraw(RedrawStrategy.Full);
                _Focus = value;
                _controlFlags |= ControlFlags.EFlagInitialFocus;
            }
        }

        /// <summary>
        /// This is the same ElementID that the click handler matches against.
        /// </summary>
        public int ControlId { get { return ElementID; } }

        #endregion

        #region Methods

        internal override void OnElementAdded(VisualElement element)
        {
            // A vertical list wraps each child's height, and a horizontal one wraps its width. The
            // choice uses the orientation at the moment the child is added, so children added
            // earlier keep their setting.
            SetRedraw(RedrawStrategy.Parent);
            ((GraphicsModel.ListModel)this._model).AddChild(element._model);
            if (Orientation == Orientation.Vertical)
            {
                element.WrapContentV = true;
            }
            else
            {
                element.WrapContentH = true;
            }
        }
        internal override void OnElementRemoved(VisualElement element)
        {
            SetRedraw(RedrawStrategy.Parent);
            ((GraphicsModel.ListModel)this._model).RemoveChild(element._model);
        }

        internal override void Draw(IPainter painter)
        {
            if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
                Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));

            // Children are not drawn here; the painter receives the whole box through AddListBox.
            painter.AddListBox(this);
        }

        internal override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdListBox);

            // After the flag word come orientation (8 bits), scroll direction (8 bits), buffer
            // size (16 bits) and initial focus (16 bits), in that order. Each field is present
            // only when its bit is set.
            Painter.Add16((int)_controlFlags);
            if ((_controlFlags & ControlFlags.EFlagOrientation) == ControlFlags.EFlagOrientation)
                Painter.Add8((int)Orientation);
            if ((_controlFlags & ControlFlags.EFlagScrollDirection) == ControlFlags.EFlagScrollDirection)
                Painter.Add8((int)ScrollDirection);
            if ((_controlFlags & ControlFlags.EFlagBufSize) == ControlFlags.EFlagBufSize)
                Painter.Add16(BufSize);
            if ((_controlFlags & ControlFlags.EFlagInitialFocus) == ControlFlags.EFlagInitialFocus)
                Painter.Add16(Focus);

            //cycle attributes            
            Painter.SectionDown();

            //cycle childs
            foreach (var ch in Children)
                ch.Externalize();

            Painter.SectionUp();
        }
        protected override void OnScreenResizeEventOverride()
        {
        }

        /// <summary>
        /// This is to be depricated since Children is a public property of base
        /// </summary>
        [Obsolete("Use Children property")]
        public void Append(VisualElement elem)
        {
            Children.Add(elem);
        }

        #endregion

        #region Events

        public event TypedEventHandler<ListBox, EventArgs<Command>> Clicked;

        /// <summary>
        /// Events for other elements are ignored. The click carries the value last assigned to
        /// Focus, typed as Command, which is an alias for int.
        /// </summary>
        protected override void OnPelredexEventOverride(int elemId)
        {
            if (elemId != ElementID)
                return;

            Command value = Focus;

            Clicked.Raise(this, new EventArgs<Command>(value));            
        }

        #endregion
    }
}
