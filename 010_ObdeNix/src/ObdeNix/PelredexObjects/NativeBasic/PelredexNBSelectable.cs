/*
 * Wraps a single child in a PelredexSelectable so it can be clicked or entered as one control.
 * Only the first PelredexNBObject added is kept, both as the drawn child and as the ContainerModel
 * content. Initialize passes the dispatcher to that child, DrawControl builds the selectable
 * around a canvas holding the child's drawing, and clicks or Enter report a control event through
 * the dispatcher, or through GlobalEvents when no dispatcher is set.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelredex.GraphicsModel;
using ObdeNix.Controls;
using ObdeNix.Data;
using System.Windows.Input;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    internal class PelredexNBSelectable : PelredexNBObject
    {
        private PelredexSelectable _selectable;
        private PelredexUIColorScheme _colorScheme;

        public PelredexNBSelectable(PelredexUIColorScheme colorScheme)
            : base(PelredexCode.KCmdSelectable)
        {
            _colorScheme = colorScheme;
            _model = new ContainerModel();
        }

        protected ContainerModel LayoutModel
        {
            get { return _model as ContainerModel; }
        }

        public override void AddChild(PelredexCommand child)
        {
            PelredexNBObject child2 = child as PelredexNBObject;

            if (child2 == null)
                return;

            // Only the first PelredexNBObject child is kept; later ones are dropped.
            if (LayoutModel.Content == null) {
                base.AddChild(child);
                //Add child to model
                LayoutModel.Content = child2.Model;
            }
        }

        public override void Initialize (IDispatcher dispatcher)
        {
            // Stores the dispatcher and initializes the one child; AddChild stores only
            // PelredexNBObject children, so the cast here matches.
            _dispatcher = dispatcher;

            if (ChildrenCount > 0) {
                IEnumerator<PelredexCommand> enumChildren = GetEnumerator();
                PelredexNBObject child = null;
                
                if (enumChildren.MoveNext())
                    child = (PelredexNBObject)enumChildren.Current;
           
                child.Initialize(_dispatcher);
            }
        }

        public override System.Windows.FrameworkElement DrawControl()
        {
            _selectable = new PelredexSelectable();

			// Any scheme other than Dark counts as light.
			if(_colorScheme != PelredexUIColorScheme.Dark)
				_selectable.IsLightScheme = true;

            _selectable.Width = _model.MeasuredSize.Width;
            _selectable.Height = _model.MeasuredSize.Height;
      
            Canvas.SetLeft(_selectable, _model.Position.X);
            Canvas.SetTop(_selectable, _model.Position.Y);

            if (ChildrenCount != 0) {
                IEnumerator<PelredexCommand> enumChildren = GetEnumerator();
                PelredexNBObject child = null;

                if (enumChildren.MoveNext())
                    child = (PelredexNBObject)enumChildren.Current;

                // The child is drawn onto a canvas of the same size, so its own Canvas.Left and
                // Top place it inside the selectable.
                Canvas canvas = new Canvas();

                canvas.Width = _selectable.Width;
                canvas.Height = _selectable.Height;
                canvas.Children.Add(child.DrawControl());
                _selectable.Content = canvas;
            }
                   
            // Keyboard focus is watched only in BasicMode; without a dispatcher it is reported as
            // a capture event.
            if(BasicMode)
                _selectable.GotKeyboardFocus +=element_GotKeyboardFocus;
            _selectable.Click +=selectable_Click;
            
			_selectable.Background = Background.GetBrush();
            return _selectable;
        }

        void selectable_Click(object sender, RoutedEventArgs e)
        {
            // Without a dispatcher a click fires both a capture event and a control event on
            // GlobalEvents; with one, it goes to the dispatcher's OnControlEvent.
            if( _dispatcher==null ){
                GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs (this));

                GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs (this));
                return;
            }
            _dispatcher.OnControlEvent("Control got capture", new PelredexControlEventArgs (this));
        }

        void element_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if( _dispatcher==null )
            {
                GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs (this));
                return;
            }
        }

        /// <summary>
        /// _selectable exists only after DrawControl, so SetFocus, RemoveFocus and GetObject depend
        /// on it having run.
        /// </summary>
        public override void SetFocus()
        {
            _selectable.HasPelredexFocus = true;
            base.SetFocus();
        }

        public override void RemoveFocus()
        {
            // Only when the selectable holds WPF keyboard focus is that focus moved to the nearest
            // focusable ancestor, or to none if no ancestor is focusable.
            if(_selectable.IsFocused){
                FrameworkElement fElement = (FrameworkElement) this._selectable.Parent;

                // Searches for a focusable parent
                while( fElement!=null && ( (fElement!=null) && !fElement.Focusable ) )
                    fElement = (FrameworkElement) fElement.Parent;

                DependencyObject focusScope = FocusManager.GetFocusScope(this._selectable);
                FocusManager.SetFocusedElement(focusScope, fElement);
            }
            
            _selectable.HasPelredexFocus = false;
            
            base.RemoveFocus();
        }


        public override FrameworkElement GetObject()
        {
            return _selectable;
        }

        public override void Enter() {
            // Enter always raises a control event; unlike the list, a selectable has no entered
            // state.
            if( _dispatcher==null ){
                GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs (this));
                return;
            }
            this._dispatcher.OnControlEvent(this , new PelredexControlEventArgs (this));
        }
    }
}
