/*
 * Turns a RedrawStrategy value into RequestRedraw calls on the element itself, its parent or its
 * outermost ancestor. There is one overload for VisualElement and one for FrameworkElement, and
 * each throws NotImplementedException for a strategy it has no case for.
 */
using System;
using System.Monad;

namespace Pelredex.Graphics
{
    internal static class RedrawStrategyExtensions
    {
        public static void ApplyTo(this RedrawStrategy strategy, VisualElement elem)
        {
            switch (strategy)
            {
                case RedrawStrategy.None:
                    break;
                // Partial and This are handled alike here: only the element itself is marked for
                // redraw.
                case RedrawStrategy.Partial:
                case RedrawStrategy.This:
                    elem.RequestRedraw();
                    break;
                case RedrawStrategy.Parent:
                    elem.Parent.DoWith(p => p.RequestRedraw());
                    break;
                // Walks up the parent chain while the current node is still a VisualElement, so
                // root ends on the first ancestor that is not one (for example a Screen), or on
                // null when the chain runs out.
                case RedrawStrategy.Full:
                    var root = elem.Parent;
                    while (root is VisualElement)
                    {
                        root = ((VisualElement)root).Parent;
                    }
                    root.DoWith(r => r.RequestRedraw());
                    break;
                default:
                    throw new NotImplementedException("Unknown enum member");
            }
        }

        /// <summary>
        /// For a FrameworkElement, Full redraws only the element itself and Parent throws. Partial
        /// has no case here and reaches the default branch.
        /// </summary>
        public static void ApplyTo(this RedrawStrategy strategy, FrameworkElement elem)
        {
            switch (strategy)
            {
                case RedrawStrategy.None:
                    break;
                case RedrawStrategy.This:
                    elem.RequestRedraw();
                    break;
                case RedrawStrategy.Parent:
                    throw new NotImplementedException();
                case RedrawStrategy.Full:
                    elem.RequestRedraw();
                    break;
                default:
                    throw new NotImplementedException("Unknown enum member");
            }
        }
    }
}
