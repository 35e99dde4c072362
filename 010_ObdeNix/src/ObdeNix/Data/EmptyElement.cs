/*
 * A focusable WPF control with no visible content that shows or hides a blue rectangle outline by
 * swapping its template.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ObdeNix.Data
{
    class EmptyElement : Control
    {
      private ControlTemplate _selectionTemplate;

      public EmptyElement()
        : base(){
          Focusable = true;
          // The outline template is built once here and reused by every SetBorder call.
          _selectionTemplate = new ControlTemplate(typeof(EmptyElement));
          FrameworkElementFactory f = new FrameworkElementFactory(typeof(Rectangle));
          f.SetValue(Shape.StrokeProperty, Brushes.Blue);
          _selectionTemplate.VisualTree = f;
      }

      protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
      {
        // Reports a hit for every point tested, so the element takes mouse input even though it
        // draws nothing.
        return new PointHitTestResult(this, hitTestParameters.HitPoint);
      }

      public void SetBorder()
      {
        this.Template = _selectionTemplate;
      }

      public void RemoveBorder()
      {
        this.Template = null;
      }
    }
}
