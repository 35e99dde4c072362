/*
 * A Canvas that lets the user drag its Draggable children with the left mouse button. It keeps a
 * band of always-visible children at the end of the child list, drawn above the others. A press
 * runs a hit test from the clicked element to find a draggable target, brings it forward, raises
 * ActiveChanged and records its start position. Mouse moves then shift it by the pointer offset
 * once a short press delay has passed. Releasing the button or leaving the canvas ends the drag,
 * and a resize pulls children back inside the new bounds. Children should be added and removed
 * through AddItem and RemoveItem so the band count matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;


namespace ObdeNix.Controls
{
    /// <summary>
    /// Carries the element that a press on the canvas has just brought forward.
    /// </summary>
    public class ActiveDraggableEventArgs : EventArgs
    {
        public Draggable ActiveElement { get; set; }
    }

    class CanvasDrag : Canvas
    {
        /// <summary>
        /// True from a press on a child until the next button release.
        /// </summary>
        private bool isDown;

        private Point startPoint;
        /// <summary>
        /// Set by MyHitTestFilter during the hit test; the press handler reads it to decide whether
        /// to look for a Draggable.
        /// </summary>
        private bool isDrag;
        private Draggable draggableElement;

        private double originalLeft;
        private double originalTop;

        /// <summary>
        /// True while the press delay runs; mouse moves are ignored until the timer tick clears it.
        /// </summary>
        private bool _delay = false;
        private DispatcherTimer _pressTimer = new DispatcherTimer(DispatcherPriority.Input);
        /// <summary>
        /// TimeSpan counts in ticks of 100 ns, so 1,000,000 ticks is 0.1 second.
        /// </summary>
        private long _delayInterval = 1000000;


        /// <summary>
        /// The number of children at the end of Children reserved for always-visible elements;
        /// ordinary elements are inserted just below this band.
        /// </summary>
        private int _alwaysVisible = 2;

        public event Action<object, ActiveDraggableEventArgs> ActiveChanged;

        public CanvasDrag()
            : base()
        {
            _pressTimer.Tick += _pressTimer_Tick;
            _pressTimer.Interval = new TimeSpan(_delayInterval);
        }

        /// <summary>
        /// Runs once per press and stops the timer, ending the delay.
        /// </summary>
        void _pressTimer_Tick(object sender, EventArgs e)
        {
            _delay = false;

            _pressTimer.Stop();
        }

        protected HitTestResultBehavior MyHitTestResult(HitTestResult htr)
        {
            return HitTestResultBehavior.Stop;
        }

        protected HitTestFilterBehavior MyHitTestFilter(DependencyObject obj)
        {
            // Stops the walk at the first visual whose IsDraggable value is true, leaving isDrag
            // set for the press handler.
            isDrag = (bool)obj.GetValue(Draggable.IsDraggableProperty);
            if (isDrag)
                return HitTestFilterBehavior.Stop;
            else
                return HitTestFilterBehavior.Continue;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // A press on the bare canvas starts nothing.
            if (e.Source.Equals(this)) return;

            isDown = true;
            startPoint = e.GetPosition(this);

            // The test starts at the clicked element, with the point given in that element's
            // coordinates.
            VisualTreeHelper.HitTest(
                (Visual)e.Source,
                MyHitTestFilter,
                MyHitTestResult,
                new PointHitTestParameters(e.GetPosition((IInputElement)e.Source)));
            if (isDrag)
            {
                UIElement rootElement = (UIElement)e.Source;
                
                // Climbs the visual tree from the clicked element to the nearest Draggable, which
                // may be the element itself; if there is none, the loop ends with null.
                do
                {
                    if (rootElement is Draggable)
                        break;
                    rootElement = (UIElement)VisualTreeHelper.GetParent(rootElement);;
                }
                while(rootElement != null);

                draggableElement = (Draggable)rootElement;

                if (draggableElement != null)
                {
                    // Example with 5 children and a band of 2: an element at index 1 is below 5 -
                    // 2 = 3. After removal the count is 4, so it is reinserted at 4 - 2 = 2, on
                    // top of the ordinary elements. An element already in the band is moved to the
                    // very end.
                    if (this.Children.IndexOf(draggableElement) < this.Children.Count - _alwaysVisible)
                    {
                        this.Children.Remove(draggableElement);
                        this.Children.Insert(this.Children.Count - _alwaysVisible, draggableElement);
                    }
                    else
                    {
                        this.Children.Remove(draggableElement);
                        this.Children.Add(draggableElement);
                    }

                    if (ActiveChanged != null)
                        ActiveChanged(this, new ActiveDraggableEventArgs() { ActiveElement = draggableElement });

                    // The element is raised and reported even when it refuses the drag here;
                    // clearing draggableElement only stops the move.
                    if (draggableElement.IsHitAvailable(e.GetPosition(draggableElement)))
                    {
                        originalLeft = Canvas.GetLeft(draggableElement);
                        originalTop = Canvas.GetTop(draggableElement);

                        _delay = true;
                        _pressTimer.Start();

                        // Canvas.GetLeft and GetTop return NaN when the position was never set,
                        // and that is treated as 0.
                        if (double.IsNaN(originalLeft))
                        {
                            originalLeft = 0;
                        }

                        if (double.IsNaN(originalTop))
                        {
                            originalTop = 0;
                        }
                    }
                    else
                    {
                        draggableElement = null;
                    }
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            isDown = false;
            draggableElement = null;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            // The new position is the start position plus the total pointer travel since the
            // press, so motion during the delay is not lost: once the delay ends, the element
            // jumps to catch up.
            if (isDown && draggableElement != null && !_delay)
            {
                Point currentPoint = e.GetPosition(this);

                double left = currentPoint.X - startPoint.X + originalLeft;
                double top = currentPoint.Y - startPoint.Y + originalTop;

                Canvas.SetLeft(draggableElement, left);
                Canvas.SetTop(draggableElement, top);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the canvas drops the target but not isDown, so later moves do nothing until
            // a new press.
            draggableElement = null;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            Size newSize = sizeInfo.NewSize;

            foreach (UIElement element in this.Children)
            {
                // Keeps each child's left or top edge at least 20 pixels inside the right and
                // bottom edges. A NaN position compares false and is left unchanged.
                if (Canvas.GetLeft(element) > newSize.Width - 20)
                {
                    Canvas.SetLeft(element, newSize.Width - 20);
                }

                if (Canvas.GetTop(element) > newSize.Height - 20)
                {
                    Canvas.SetTop(element, newSize.Height - 20);
                }
            }
        }

        public void AddItem(Draggable element)
        {
            if (this.Children.Contains(element))
                return;

            // Always-visible elements are appended and widen the band; other elements are inserted
            // just below the band.
            if (element.IsAlwaysVisible)
            {
                _alwaysVisible++;
                this.Children.Add(element);
            }
            else
            {
                this.Children.Insert(this.Children.Count - _alwaysVisible, element);
            }
        }

        public void RemoveItem(Draggable element)
        {
            // Shrinks the band to match the element that is leaving it.
            if (element.IsAlwaysVisible)
            {
                _alwaysVisible--;
            }

            this.Children.Remove(element);
        }

    }
}
