using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdeNix.Controls
{
    /// <summary>
    /// A panel that CanvasDrag can raise and move. IsDraggable is inherited, so every element
    /// inside the panel reports it to the canvas hit test; IsHitAvailable then decides whether a
    /// press at a point starts a drag.
    /// </summary>
    public class Draggable : UserControl
    {
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.RegisterAttached("IsDraggable", typeof(Boolean), typeof(Draggable),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public Draggable()
        {
            IsDraggable = true;
        }

        public Boolean IsDraggable
        {
            get { return (Boolean)GetValue(IsDraggableProperty); }
            set { SetValue(IsDraggableProperty, value); }
        }

        /// <summary>
        /// Panels added with IsAlwaysVisible set stay above the others; CanvasDrag counts them apart.
        /// </summary>
        public bool IsAlwaysVisible { get; set; }

        /// <summary>
        /// The point is in this panel's coordinates.
        /// </summary>
        public virtual Boolean IsHitAvailable(Point point)
        {
            return IsDraggable;
        }
    }
}
