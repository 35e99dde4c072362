namespace Pelredex.Graphics
{
    using System;
    using System.Linq;

    using Pelredex;
    using Pelredex.Graphics.Exceptions;
    using Pelredex.GraphicsModel;
    
    /// <summary>
    /// This is an abstract base, root class for every Pelredex non-graphical element. UI and Non-Visual Elements are derived from this class.
    /// </summary>
    public abstract class FrameworkElement
    {
        /// <summary>
        /// The reference to the model of our element. All UI (including non-visual) components should have a Model representing them.
        /// </summary>
        internal BaseModel _model;

        /// <summary>
        /// Element's parent. Should be non-null.
        /// </summary>
        private FrameworkElement _parent;

        /// <summary>
        /// Designates whether repainting is needed (or in other words if we use cached results).
        /// </summary>
        private bool _needsredraw;

        /// <summary>
        /// A backing store for <see cref="Painter"/> property.
        /// The method is an override point only.
        /// </summary>
        /// <returns>
        /// The painter instance.
        /// </returns>
        internal abstract IPainter GetPainterOverride();

        /// <summary>
        /// This is an override point for a derived visible or non-visible UI element.
        /// It should be ubiquitous enough to retrieve a UI model from therein.
        /// </summary>
        /// <returns>A result of a UI model</returns>
        protected abstract int GetUIModelOverride();

        /// <summary>
        /// Gets the absolute position. The position is absolute from the root of the Pelredex component internal tree. Gets the origin position from the component.
        /// </summary>
        /// <value>
        /// The origin position.
        /// </value>
        internal abstract Point AbsolutePosition { get; }

        /// <summary>
        /// Gets the origin position of the component wrt its parent.
        /// </summary>
        /// <value>
        /// The origin position.
        /// </value>
        public abstract Point RelativePosition { get; }
        
        /// <summary>
        /// Serielalizes the current instance into <see cref="GraphicsMLContent"/>.
        /// </summary>
        internal abstract void Externalize();

        /// <summary>
        /// Propagates the moving event to update the attributes when parent binding has been updated.
        /// </summary>
        /// <param name="attached">if set to <c>true</c> the parent has been attached.</param>
        internal abstract void UpdateParent(bool attached);

        /// <summary>
        /// Handles an event targeted at the element with the given id.
        /// </summary>
        /// <param name="elemId">The element id.</param>
        internal abstract void OnPelredexEvent(int elemId);

        /// <summary>
        /// Handles a resize of the screen.
        /// </summary>
        internal abstract void OnScreenResizeEvent();

        /// <summary>
        /// Gets the painter assigned to this element.
        /// </summary>
        /// <value>
        /// The painter.
        /// </value>
        internal IPainter Painter
        {
            get
            {
                // The painter is fetched from the override on every read; it is null while the
                // element has no painter.
                return this.GetPainterOverride();
            }
        }

        /// <summary>
        /// Gets the UI model corresponding to this element, if any.
        /// </summary>
        /// <value>
        /// The UI model.
        /// </value>
        internal int GetUIModel
        {
            get
            {
                return this.GetUIModelOverride();
            }
        }

        /// <summary>
        /// Gets the UI model corresponding to this element, if any, for the derivatives (friendly).
        /// </summary>
        /// <value>
        /// The UI model.
        /// </value>
        protected int UIModel
        {
            get
            {
                // Forwards through the internal property so derived classes and internal callers
                // share the same override.
                return this.GetUIModel;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkElement"/> class. Can only be derived from within this assembly/library.
        /// </summary>
        internal FrameworkElement() : base()
        {
        }

        /// <summary>
        /// Gets or sets the parent. Should not be null.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        /// <exception cref="Pelredex.Graphics.Exceptions.MultipleParentsNotAllowedException">
        /// When attempting to set non-null parent to an element that already has non-null parent.
        /// </exception>
        public FrameworkElement Parent
        {
            get
            {
                return _parent;
            }

            internal set
            {
                // Rejects attaching to a second parent; the current parent must first be cleared
                // by setting null.
                if (value.IsNotNull() && _parent.IsNotNull())
                {
                    throw new MultipleParentsNotAllowedException("UIElement should have the only parent");
                }
                else
                {
                    // The field is assigned before UpdateParent so that overrides already see the
                    // new parent.
                    _parent = value;

                    // Setting null when already detached still calls UpdateParent(false).
                    if (_parent == null)
                    {
                        // Detach occured.
                        UpdateParent(false);
                    }
                    else
                    {
                        if (Painter != null)
                        {
                            // Attach work runs only when a painter exists, because UpdateParent
                            // reads its size and ids; without one the element stays unregistered.
                            UpdateParent(true);
                        }
                    }
                }
            }
        }

        public void Detach()
        {
            // Goes through the setter so that detach notification happens as well.
            this.Parent = null;
        }
        
        /// <summary>
        /// Sets the redraw flag for the element.
        /// </summary>
        /// <param name="strategy">The strategy.</param>
        internal virtual void SetRedraw(RedrawStrategy strategy)
        {
            // The strategy decides which elements get marked, so the element itself may not be the
            // one flagged.
            strategy.ApplyTo(this);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this element needs new redraw process.
        /// </summary>
        /// <c>true</c> if [needs redraw]; otherwise, <c>false</c>.
        internal bool NeedsRedraw
        {
            get
            {
                // Once a derived override reports true, the flag latches until it is set to false
                // explicitly.
                _needsredraw = _needsredraw || NeedsRedrawOverride();

                return _needsredraw;
            }

            set
            {
                _needsredraw = value;
            }
        }

        /// <summary>
        /// Requests the redraw.
        /// </summary>
        internal void RequestRedraw()
        {
            // The element flag is set even when no painter is attached, so the redraw applies
            // after attach.
            _needsredraw = true;

            if (Painter != null)
            {
                // Painter is read again for this line, so the override is called twice.
                Painter.InvalidateFlag = true;
            }
        }

        /// <summary>
        /// Indicates that the derived class overrides <see cref="NeedsRedraw"/> default implementation.
        /// </summary>
        /// <returns>
        /// True if needs redraw, false otherwise.
        /// </returns>
        protected virtual bool NeedsRedrawOverride()
        {
            return false;
        }
    }
}
