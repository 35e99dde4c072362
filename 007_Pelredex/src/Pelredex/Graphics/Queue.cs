/*
 * A list that shows its tail. Children sit in a ListModel and wrap their content along the list
 * axis. Draw skips leading children until the rest fit inside the padded area, then stacks and
 * draws only those. Margins and padding are resolved against the painter's physical screen size.
 * Externalize writes under the ListBox section code with the same flag layout.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using System;

namespace Pelredex.Graphics
{
    public sealed class Queue : CustomPanel
    {
        protected override Size MeasureOverride(Size availableSize) { throw new System.NotSupportedException(); }
        protected override Size ArrangeOverride(Size finalSize) { throw new System.NotSupportedException(); }

        #region Private

        [Flags]
        private enum ControlFlags
        {
            //external queue flags

            EFlagExpandable = 0x8000,          //bit 15
            EFlagClickable = 0x4000,           //bit 14
            EFlagOrientation = 0x2000,         //bit 13
            EFlagScrollDirection = 0x1000,     //bit 12
            EFlagBufSize = 0x0800,             //bit 11
            EFlagInitialFocus = 0x0400,        //bit 10
        };

        #endregion

        private ControlFlags _controlFlags;

        private Direction _scrollDirection;

        #region ctor

        public Queue()
        {
            _model = new GraphicsModel.ListModel();
            // Expandable and BufSize are set from construction and never cleared; no code here
            // ever sets Clickable or InitialFocus.
            _controlFlags = ControlFlags.EFlagExpandable | ControlFlags.EFlagBufSize;
        }

        #endregion

        #region properties

        public Orientation Orientation
        {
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

        public int ControlId { get { return ElementID; } }

        #endregion

        #region Methods

        internal override void OnElementAdded(VisualElement element)
        {
            ((GraphicsModel.ListModel)this._model).AddChild(element._model);

            if (Orientation == Orientation.Vertical)
            {
                element.WrapContentV = true;
            }
            else
            {
                element.WrapContentH = true;
            }
            SetRedraw(RedrawStrategy.Parent);
        }
        internal override void OnElementRemoved(VisualElement element)
        {
            ((GraphicsModel.ListModel)this._model).RemoveChild(element._model);
            SetRedraw(RedrawStrategy.Parent);
        }

        internal override void Draw(IPainter painter)
        {
            // The physical screen size is used to turn margin and padding values into absolute
            // lengths.
            Pelredex.GraphicsModel.PelredexSize screenSize = new GraphicsModel.PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);

            if (StandardFlags.HasFlag(StandardFlags.EFlagBackground))
                Painter.FillBackground(Background, new Rect(RenderPosition, new Size(_model.MeasuredSize)));

            if (Orientation == Orientation.Vertical)
            {
                // The total extent of all children, margins included, minus the inner height
                // (measured height less top and bottom padding) gives how far the children
                // overflow.
                var measuredSpace = Children.Sum((ch) => ch.Margin.Top.GetAbsolute(screenSize) + ch._model.MeasuredSize.Height + ch.Margin.Bottom.GetAbsolute(screenSize));

                //adjust for aligning measured input space
                measuredSpace -= (_model.MeasuredSize.Height - Padding.Top.GetAbsolute(screenSize) - Padding.Bottom.GetAbsolute(screenSize));

                // Each skipped child reduces the overflow, and scanning stops once it is zero or
                // less. Example: with an inner height of 100 and five children of 30 with no
                // margins, the overflow is 50. Skipping child 0 leaves 20 and child 1 leaves -10,
                // so children 2 to 4 are shown. With no overflow, no child is skipped.
                int i = 0;
                //forward scan over elements to see if we can make it fit
                while (measuredSpace > 0 && i < Children.Count)
                {
                    measuredSpace -= Children[i].Margin.Top.GetAbsolute(screenSize) + Children[i]._model.MeasuredSize.Height + Children[i].Margin.Bottom.GetAbsolute(screenSize);
                    i++;
                }

                // Visible children are stacked from the top padding. Each is placed after its top
                // margin, and the running position then advances by its full margin box; X is left
                // as it was. In the example the children land at 0, 30 and 60 past the padding.
                double start = Padding.Top.GetAbsolute(screenSize);

                while (i < Children.Count)
                {
                    Children[i]._model.Position = new GraphicsModel.PelredexPoint(Children[i]._model.Position.X, start + Children[i].Margin.Top.GetAbsolute(screenSize));

                    start = start + Children[i].Margin.Top.GetAbsolute(screenSize) + Children[i]._model.MeasuredSize.Height + Children[i].Margin.Bottom.GetAbsolute(screenSize);

                    Children[i].Draw(painter);

                    i++;
                }
            }
            else
            {
                // The same logic runs on the horizontal axis with left and right margins, padding
                // and widths; Y positions are left as they were.
                var measuredSpace = Children.Sum((ch) => ch.Margin.Left.GetAbsolute(screenSize) + ch._model.MeasuredSize.Width + ch.Margin.Right.GetAbsolute(screenSize));

                //adjust for aligning measured input space
                measuredSpace -= (_model.MeasuredSize.Width - Padding.Left.GetAbsolute(screenSize) - Padding.Right.GetAbsolute(screenSize));

                int i = 0;
                //forward scan over elements to see if we can make it fit
                while (measuredSpace > 0 && i < Children.Count)
                {
                    measuredSpace -= Children[i].Margin.Left.GetAbsolute(screenSize) + (Children[i]._model.MeasuredSize.Width) + Children[i].Margin.Right.GetAbsolute(screenSize);
                    i++;
                }

                double start = Padding.Left.GetAbsolute(screenSize);

                while (i < Children.Count)
                {
                    Children[i]._model.Position = new GraphicsModel.PelredexPoint(start + Children[i].Margin.Left.GetAbsolute(screenSize), Children[i]._model.Position.Y);

                    start = start + Children[i].Margin.Left.GetAbsolute(screenSize) + Children[i]._model.MeasuredSize.Width + Children[i].Margin.Right.GetAbsolute(screenSize);

                    Children[i].Draw(painter);

                    i++;
                }
            }
        }

        internal override void Externalize()
        {
            Painter.NewSection(this, SectionCodes.KCmdListBox);

            // The orientation and scroll direction bytes follow only once their setters have been
            // used.
            Painter.Add16((int)_controlFlags);
            if ((_controlFlags & ControlFlags.EFlagOrientation) == ControlFlags.EFlagOrientation)
                Painter.Add8((int)Orientation);
            if ((_controlFlags & ControlFlags.EFlagScrollDirection) == ControlFlags.EFlagScrollDirection)
                Painter.Add8((int)ScrollDirection);

            // EFlagBufSize is always set, so this 16-bit zero sits where ListBox writes its buffer
            // size under the same section code. No focus field follows, because that bit is never
            // set.
            Painter.Add16(0);

            //cycle attributes            
            Painter.SectionDown();
            
            //cycle childs
            foreach (var ch in Children)
                ch.Externalize();
            
            Painter.SectionUp();
        }

        public void Append(VisualElement elem)
        {
            Children.Add(elem);
        }

        #endregion
    }
}
