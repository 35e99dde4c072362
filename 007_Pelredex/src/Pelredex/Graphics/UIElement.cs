using System;
using System.Linq;

namespace Pelredex.Graphics
{
    using System.Xml.Linq;

    using Pelredex.GraphicsModel;

    // derived from http://msdn.microsoft.com/ja-jp/library/system.windows.frameworkelement.aspx
    public abstract class UIElement : FrameworkElement
    {
        // A reference to the height design of the element.
        private Breadth _height;

        // A reference to the width design of the element
        private Breadth _width;

        // A reference to the margin design of the element.
        private Thickness _margin;

        // A reference to the padding design of the element.
        private Thickness _padding;

        // The visibility design state of the element.
        private Visibility _visibility;

        /// <summary>
        /// Obsolete. Defines the background of the element.
        /// </summary>
        private Brush _background = new SolidColorBrush(Colors.Transparent);
        
        /// <summary>
        /// Draws the class on the painter surface.
        /// </summary>
        /// <param name="painter">The painter.</param>
        internal abstract void Draw(IPainter painter);

        /// <summary>
        /// Gets or sets origin point for the element. The origin point defined within an elementree is always absolute calculated relative to the segment's origin on the screen.
        /// </summary>
        public Point Origin
        {
            get
            {
                // The model's origin is optional; an unset origin reads as the default Point.
                System.Nullable<PelredexPoint> OriginValue = _model.Origin;
                if (OriginValue.HasValue)
                {
                    return new Point(_model.Origin.Value.X, _model.Origin.Value.Y);
                }
                else
                {
                    return new Point();
                }
            }

            set
            {
                // The redraw is requested before the model changes.
                SetRedraw(RedrawStrategy.Full);
                this._model.Origin = new PelredexPoint(value.X, value.Y);
                // Marks the origin as explicitly set, separately from its value.
                this.StandardFlags |= StandardFlags.EFlagOrigin;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="UIElement"/> overall should wrap its content.
        /// </summary>
        /// <value>
        ///   <c>true</c> if wrap; otherwise, <c>false</c>.
        /// </value>
        public bool WrapContent
        {
            get
            {
                // Reads true only when both directions wrap; mixed settings read false.
                return this.WrapContentH && this.WrapContentV;
            }

            set
            {
                // Each setter requests its own full redraw, so this triggers two.
                this.WrapContentH = value;
                this.WrapContentV = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the element should wrap its content horizontally.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [wrap content h]; otherwise, <c>false</c>.
        /// </value>
        public bool WrapContentH
        {
            get
            {
                return (StandardFlags & StandardFlags.EFlagWrapContentH) == StandardFlags.EFlagWrapContentH;
            }

            set
            {
                if (value)
                {
                    StandardFlags |= StandardFlags.EFlagWrapContentH;
                    // A nonzero width keeps fixed sizing; wrap only sets the sizing mode when no
                    // explicit width is in force.
                    if (this.Width == 0d)
                    {
                        this._model.HorizontalSizeComputing = PelredexSizeComputing.WrapContent;
                    }
                }
                else
                {
                    StandardFlags &= ~StandardFlags.EFlagWrapContentH;
                    if (this.Width == 0d)
                    {
                        // Turning wrap off with no explicit width falls back to filling the
                        // parent.
                        this._model.HorizontalSizeComputing = PelredexSizeComputing.FillParent;
                    }
                }

                // The derived hook runs after the flag and model are updated, so it sees the new
                // state.
                SetWrapContentHOverride(value);

                SetRedraw(RedrawStrategy.Full);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the element should wrap its content vertically.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [wrap content v]; otherwise, <c>false</c>.
        /// </value>
        public bool WrapContentV
        {
            get
            {
                return (StandardFlags & StandardFlags.EFlagWrapContentV) == StandardFlags.EFlagWrapContentV;
            }

            set
            {
                if (value)
                {
                    StandardFlags |= StandardFlags.EFlagWrapContentV;
                    // Same rule as horizontal wrap: an explicit height overrides the wrap setting.
                    if (this.Height == 0d)
                    {
                        this._model.VerticalSizeComputing = PelredexSizeComputing.WrapContent;
                    }
                }
                else
                {
                    StandardFlags &= ~StandardFlags.EFlagWrapContentV;
                    if (this.Height == 0d)
                    {
                        this._model.VerticalSizeComputing = PelredexSizeComputing.FillParent;
                    }
                }

                SetWrapContentVOverride(value);

                SetRedraw(RedrawStrategy.Full);
            }
        }

        /// <summary>
        /// Sets the horizontal wrap content override.
        /// </summary>
        /// <param name="flagValue">if set to <c>true</c> [flag value].</param>
        internal virtual void SetWrapContentHOverride(bool flagValue)
        {
        }

        /// <summary>
        /// Sets the vertical wrap content override.
        /// </summary>
        /// <param name="flagValue">if set to <c>true</c> [flag value].</param>
        internal virtual void SetWrapContentVOverride(bool flagValue)
        {
        }

        /// <summary>
        /// Gets or sets the height design for this element.
        /// </summary>
        public Breadth Height
        {
            get
            {
                return _height;
            }

            set
            {
                // Values that are not finite or are negative are rejected before any state
                // changes.
                if (System.BreadthExtensions.IsNotFinite(value))
                {
                    throw new NotFiniteNumberException("Height should be finite");
                }

                if (System.BreadthExtensions.IsNegative(value))
                {
                    throw new ArgumentException("Height must be non-negative");
                }

                // The redraw is requested before validation passes to the model but after argument
                // checks, so a rejected value causes no redraw.
                SetRedraw(RedrawStrategy.Full);
                
                this._height = value;
                if (Painter != null)
                {
                    // Width is kept from the current model and only height is resolved against the
                    // painter's physical size; without a painter the model size is set later, in
                    // UpdateParent.
                    this._model.Size = new PelredexSize(_model.Size.Width, value.GetAbsolute(new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight)));
                }

                // A zero height means "not fixed"; the sizing mode then follows the vertical wrap
                // flag.
                if (value != 0d)
                {
                    this._model.VerticalSizeComputing = Pelredex.GraphicsModel.PelredexSizeComputing.FixedSize;
                }
                else
                {
                    if (WrapContentV)
                    {
                        this._model.VerticalSizeComputing = Pelredex.GraphicsModel.PelredexSizeComputing.WrapContent;
                    }
                    else
                    {
                        this._model.VerticalSizeComputing = Pelredex.GraphicsModel.PelredexSizeComputing.FillParent;
                    }
                }

                // The size flag is shared by width and height and is never cleared here.
                this.StandardFlags |= StandardFlags.EFlagSize;
            }
        }

        /// <summary>
        /// Gets or sets the width design for this element.
        /// </summary>
        public Breadth Width
        {
            get
            {
                return _width;
            }

            set
            {
                if (System.BreadthExtensions.IsNotFinite(value))
                {
                    throw new NotFiniteNumberException("Width should be finite");
                }

                if (System.BreadthExtensions.IsNegative(value))
                {
                    throw new ArgumentException("Width must be non-negative");
                }

                SetRedraw(RedrawStrategy.Full);

                this._width = value;
                if (Painter != null)
                {
                    // Only the width component is replaced, resolved against the painter's
                    // physical size.
                    this._model.Size = new PelredexSize(value.GetAbsolute(new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight)), this._model.Size.Height);
                }

                // A zero width means "not fixed"; the sizing mode then follows the horizontal wrap
                // flag.
                if (value != 0d)
                {
                    this._model.HorizontalSizeComputing = Pelredex.GraphicsModel.PelredexSizeComputing.FixedSize;
                }
                else
                {
                    if (WrapContentH)
                    {
                        this._model.HorizontalSizeComputing = Pelredex.GraphicsModel.PelredexSizeComputing.WrapContent;
                    }
                    else
                    {
                        this._model.HorizontalSizeComputing = Pelredex.GraphicsModel.PelredexSizeComputing.FillParent;
                    }
                }

                this.StandardFlags |= StandardFlags.EFlagSize;
            }
        }

        /// <summary>
        /// Gets or sets the margin design for this element.
        /// </summary>
        public Thickness Margin
        {
            get
            {
                return _margin;
            }

            set
            {
                SetRedraw(RedrawStrategy.Full);

                this._margin = value;
                // Each side is resolved against the painter's full physical size; without a
                // painter the model margin is filled in on attach.
                if (Painter != null)
                {
                    PelredexSize size = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
                    this._model.Margin = new PelredexThickness(value.Left.GetAbsolute(size), value.Top.GetAbsolute(size), value.Right.GetAbsolute(size), value.Bottom.GetAbsolute(size));
                }

                this.StandardFlags |= StandardFlags.EFlagMargin;
            }
        }

        /// <summary>
        /// Gets or sets the padding design for this element.
        /// </summary>
        public Thickness Padding
        {
            get
            {
                return _padding;
            }

            set
            {
                // Padding redraws only this element, unlike margin, which requests a full redraw.
                SetRedraw(RedrawStrategy.This);

                this._padding = value;
                if (Painter != null)
                {
                    PelredexSize size = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
                    this._model.Padding = new PelredexThickness(value.Left.GetAbsolute(size), value.Top.GetAbsolute(size), value.Right.GetAbsolute(size), value.Bottom.GetAbsolute(size));
                }

                this.StandardFlags |= StandardFlags.EFlagPadding;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UIElement"/> class.
        /// Constructions of UI element is restricted to be in Pelredex.Graphics assembly only.
        /// </summary>
        internal UIElement() : base()
        {
            // A new element starts with no layout property marked as explicitly set.
            this.StandardFlags = StandardFlags.EFlagNone;
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of the element.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                switch (this._model.HorizontalAlignment)
                {
                    case Pelredex.GraphicsModel.PelredexHorizontalAlignment.Left:
                        return HorizontalAlignment.Left;
                    case Pelredex.GraphicsModel.PelredexHorizontalAlignment.Center:
                        return HorizontalAlignment.Center;
                    case Pelredex.GraphicsModel.PelredexHorizontalAlignment.Right:
                        return HorizontalAlignment.Right;
                    // Model values outside the three known cases read as Left.
                    default:
                        return HorizontalAlignment.Left;
                }
            }

            set
            {
                // Alignment changes redraw the parent, since the parent positions this element.
                SetRedraw(RedrawStrategy.Parent);

                switch (value)
                {
                    case HorizontalAlignment.Left:
                        this._model.HorizontalAlignment = Pelredex.GraphicsModel.PelredexHorizontalAlignment.Left;
                        break;
                    case HorizontalAlignment.Center:
                        this._model.HorizontalAlignment = Pelredex.GraphicsModel.PelredexHorizontalAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        this._model.HorizontalAlignment = Pelredex.GraphicsModel.PelredexHorizontalAlignment.Right;
                        break;
                    // Unknown enum values are stored as Left.
                    default:
                        this._model.HorizontalAlignment = Pelredex.GraphicsModel.PelredexHorizontalAlignment.Left;
                        break;
                }

                this.StandardFlags |= StandardFlags.EFlagHAlignment;
            }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of the element.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                switch (this._model.VerticalAlignment)
                {
                    case Pelredex.GraphicsModel.PelredexVerticalAlignment.Top:
                        return VerticalAlignment.Top;
                    case Pelredex.GraphicsModel.PelredexVerticalAlignment.Center:
                        return VerticalAlignment.Center;
                    case Pelredex.GraphicsModel.PelredexVerticalAlignment.Bottom:
                        return VerticalAlignment.Bottom;
                    // Model values outside the three known cases read as Top.
                    default:
                        return VerticalAlignment.Top;
                }
            }

            set
            {
                SetRedraw(RedrawStrategy.Parent);

                switch (value)
                {
                    case VerticalAlignment.Top:
                        this._model.VerticalAlignment = Pelredex.GraphicsModel.PelredexVerticalAlignment.Top;
                        break;
                    case VerticalAlignment.Center:
                        this._model.VerticalAlignment = Pelredex.GraphicsModel.PelredexVerticalAlignment.Center;
                        break;
                    case VerticalAlignment.Bottom:
                        this._model.VerticalAlignment = Pelredex.GraphicsModel.PelredexVerticalAlignment.Bottom;
                        break;
                    default:
                        this._model.VerticalAlignment = Pelredex.GraphicsModel.PelredexVerticalAlignment.Top;
                        break;
                }

                this.StandardFlags |= StandardFlags.EFlagVAlignment;
            }
        }

        /// <summary>
        /// Gets or sets the visibility status for this element.
        /// </summary>
        [Obsolete("This property does not do anything")]
        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }

            set
            {
                // Only a redraw is requested; the value is stored but nothing else reads it here.
                SetRedraw(RedrawStrategy.Parent);
                this._visibility = value;
            }
        }

        /// <summary>
        /// Gets the element id for a given element within the painter's coordinate system.
        /// </summary>
        public int ElementID { get; private set; }

        /// <summary>
        /// Propagates the moving event to update the attributes when parent binding has been updated.
        /// </summary>
        /// <param name="attached">if set to <c>true</c> the parent has been attached.</param>
        internal override void UpdateParent(bool attached)
        {
            if (attached)
            {
                // A new id is taken from the painter on every attach, so reattaching changes the
                // id.
                this.ElementID = Painter.NextId();
                PelredexSize size = new PelredexSize(Painter.PhysicalWidth, Painter.PhysicalHeight);
                // Sizes and thicknesses set before attach are resolved here now that the painter's
                // physical size is known.
                this._model.Size = new PelredexSize(Width.GetAbsolute(size), Height.GetAbsolute(size));
                this._model.Margin = new PelredexThickness(_margin.Left.GetAbsolute(size), _margin.Top.GetAbsolute(size), _margin.Right.GetAbsolute(size), _margin.Bottom.GetAbsolute(size));
                this._model.Padding = new PelredexThickness(_padding.Left.GetAbsolute(size), _padding.Top.GetAbsolute(size), _padding.Right.GetAbsolute(size), _padding.Bottom.GetAbsolute(size));
            }
            else
            {
                // Zero marks a detached element; GetElement(0) therefore matches any detached
                // element.
                this.ElementID = 0;
            }
        }

        /// <summary>
        /// Finds a UI element in a given tree.
        /// </summary>
        /// <param name="elementId">The element id to find.</param>
        /// <returns>Return the found element, or null if the element id has not been found.</returns>
        internal virtual UIElement GetElement(int elementId)
        {
            // The base class only checks itself; containers are expected to search their children.
            if (this.ElementID == elementId)
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the standard flags assigned for this element.
        /// </summary>
        internal StandardFlags StandardFlags { get; set; }

        /// <summary>
        /// Gets the type of horizontal sizing for this element.
        /// </summary>
        internal SizingType HorizontalSizingType
        {
            get
            {
                switch (this._model.HorizontalSizeComputing)
                {
                    case Pelredex.GraphicsModel.PelredexSizeComputing.FillParent:
                        return SizingType.FillParent;
                    case Pelredex.GraphicsModel.PelredexSizeComputing.WrapContent:
                        return SizingType.WrapContent;
                }
                
                // Any sizing mode other than fill-parent or wrap-content is reported as fixed
                // size.
                return SizingType.FixedSize;
            }
        }

        /// <summary>
        /// Gets the type of vertical sizing for this element.
        /// </summary>
        internal SizingType VerticalSizingType
        {
            get
            {
                switch (this._model.VerticalSizeComputing)
                {
                    case Pelredex.GraphicsModel.PelredexSizeComputing.FillParent:
                        return SizingType.FillParent;
                    case Pelredex.GraphicsModel.PelredexSizeComputing.WrapContent:
                        return SizingType.WrapContent;
                }

                return SizingType.FixedSize;    
            }
        }

        /// <summary>
        /// Gets or sets the background brush that paints the background of the component.
        /// </summary>
        public Brush Background
        {
            get
            {
                return _background;
            }

            set
            {
                SetRedraw(RedrawStrategy.This);
                // Null resets to a transparent brush and clears the flag, so the getter never
                // returns null.
                if (value != null)
                {
                    StandardFlags |= StandardFlags.EFlagBackground;
                    _background = value;
                }
                else
                {
                    _background = new SolidColorBrush(Colors.Transparent);
                    StandardFlags &= ~StandardFlags.EFlagBackground;
                }
            }
        }
    }
}
