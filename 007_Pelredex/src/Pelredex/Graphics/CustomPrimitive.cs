/*
 * Fixes the layout path for primitives: the sealed MeasureCore and ArrangeCore pass straight to
 * the abstract MeasureOverride and ArrangeOverride, which subclasses must supply instead.
 */
namespace Pelredex.Graphics
{
    public abstract class CustomPrimitive : VisualElement
    {
        #region methods

        protected abstract Size MeasureOverride(Size availableSize);

        protected abstract Size ArrangeOverride(Size finalSize);

        protected sealed override Size MeasureCore(Size availableSize)
        {
            return MeasureOverride(availableSize);
        }

        protected sealed override Size ArrangeCore(Size finalSize)
        {
            return ArrangeOverride(finalSize);
        }

        #endregion

    }
}
