/*
 * Base for the stroke-and-fill shapes. It maps Fill onto the element background, tracks which of
 * Stroke and StrokeThickness were set through control bits that subclasses write in Externalize,
 * and wraps subclass layout in margin and half-stroke insets. MeasureCore and ArrangeCore are
 * sealed, so subclasses take part in layout only through MeasureOverride and ArrangeOverride and
 * through the sides they report in Indent. Init reads Background, Foreground and StrokeThickness
 * from XML through the same property setters.
 */
using System;
using System.Xml.Linq;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Presents a base class for all Shape objects. Defines a shape's Fill and Stroke properties.
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    public abstract class Shape : VisualElement
    {
        /// <summary>
        /// Internal so that subclasses can read it in Externalize and reset it in Init; each bit
        /// shows whether its value is written out.
        /// </summary>
        internal ControlFlags _controlFlags;
        double _strokeThickness;

        #region Enumerators

        [Flags]
        internal enum ControlFlags
        {
            /// <summary>
            /// The bits sit in the high byte of the 16-bit value written by Add16.
            /// </summary>
            EFlagForegroundColor = 0x8000,
            EFlagBackgroundColor = 0x4000,
            EFlagStrokeThickness = 0x2000,
            EFlagNone = 0x0000
        }

        #endregion

        /// <summary>
        /// Sides that reserve half the stroke width during measuring; see Thickness.
        /// </summary>
        internal abstract StrokeIndent Indent { get; }

        #region Constructors

        protected Shape()
        {
            
        }

        #endregion

        /// <summary>
        /// Sealed so no shape can change where it is rendered; it just returns the base position.
        /// </summary>
        internal sealed override Point RenderPosition
        {
            get { return base.RenderPosition; }
        }
        
        #region Public Properties

        /// <summary>
        ///  Specifies the brush used to paint the interior of a Shape.
        /// </summary>
        public Brush Fill
        {
            get { return base.Background; }
            set { base.Background = value; } 
        }

        Brush _stroke = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Specifies the brush used to paint the Shape.
        /// </summary>
        public Brush Stroke
        {
            get { return _stroke; }
            set
            {
                // Redraw is requested even when the new value is null.
                SetRedraw(RedrawStrategy.Full);  

                // Setting value to null implies that we use default value
                if (value != null)
                {
                    _stroke = value;
                    _controlFlags |= ControlFlags.EFlagForegroundColor;
                }
                else
                {
                    // Null restores black and clears the bit, so Externalize then leaves the brush
                    // out.
                    _stroke = new SolidColorBrush(Colors.Black);

                    // Turn off bit
                    _controlFlags &= ~ControlFlags.EFlagForegroundColor;
                }
            }
        }

        /// <summary>
        /// Specifies the width of the Shape outline.
        /// </summary>
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                SetRedraw(RedrawStrategy.Full);
                _strokeThickness = value;
                // The bit is set for any value, including 0, so an explicit thickness is always
                // written once assigned.
                _controlFlags |= ControlFlags.EFlagStrokeThickness;
            }
        }

        private Thickness Thickness
        {
            get
            {
                // With StrokeThickness 4 and all sides indented each side gets 2; a Line (Indent
                // None) gets all zeros.
                double d = StrokeThickness / 2.0d;
                double left = (Indent.IsLeft()) ? d : 0;
                double top = (Indent.IsTop()) ? d : 0;
                double right = (Indent.IsRight()) ? d : 0;
                double bottom = (Indent.IsBottom()) ? d : 0;
                return new Thickness(left, top, right, bottom);
            }
        }

        #endregion

        #region Protected Methods

        protected sealed override Size MeasureCore(Size availableSize)
        {
            if (Painter != null)
            {
                var panelSize = new PelredexSize(Painter.PhysicalWidth,Painter.PhysicalHeight);
                Size size = Margin.ApplyTo(availableSize, panelSize);
                // Margin is applied and then half-stroke insets; the subclass measures the rest,
                // and DisapplyFrom undoes both on the way out, in reverse order.
                Size desiredSize = MeasureOverride(Thickness.ApplyTo(size, panelSize));
                return Margin.DisapplyFrom(Thickness.DisapplyFrom(desiredSize, panelSize), panelSize);
            }
            // Without a Painter there is no panel size to resolve measurements against, so both
            // layout passes report an empty size.
            return new Size();
        }

        protected sealed override Size ArrangeCore(Size finalSize)
        {
            if (Painter != null)
            {
                var panelSize = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
                Size size = Margin.ApplyTo(finalSize, panelSize);
                // The subclass result is discarded; the arranged size is always the incoming
                // finalSize.
                ArrangeOverride(size);
                return finalSize;
            }
            return new Size();
        }

        protected abstract Size MeasureOverride(Size availableSize);
        protected abstract Size ArrangeOverride(Size finalSize);

        #endregion

        protected override void Init(XElement xElement, Screen screen)
        {
            base.Init(xElement, screen);

            // Init Fill property.
            var fill = LoadPropertyBrush(screen, xElement, "Background");
            // A solid transparent background is skipped so Fill keeps its current value; any other
            // result, including null, is assigned.
            if (!(fill is SolidColorBrush) || ((fill as SolidColorBrush).Color != Colors.Transparent)) 
            {
                Fill = fill;    
            }
            
            // Init Stroke property.
            var foreground = LoadPropertyColor(xElement, "Foreground");
            if (foreground != null)
            {
                // Going through the Stroke setter sets the foreground bit; a missing attribute
                // leaves the default black stroke with the bit cleared.
                Stroke = new SolidColorBrush(foreground);
            }

            // Init StrokeThickness property.
            double? strokeThickness = LoadPropertyDoubleNullable(xElement, "StrokeThickness");
            // Only a present attribute goes through the setter, so the thickness bit stays clear
            // otherwise.
            if (strokeThickness.HasValue)
            {
                StrokeThickness = strokeThickness.Value;
            }

        }
    }
}
