/*
 * Shows its children as items of a list box, in one row or column, and reports the chosen row to
 * the dispatcher. Children go into both the command list and the ListModel, so layout and drawing
 * see the same items. Initialize creates the list box and hooks its events, so it must run before
 * DrawControl, which fills the box with one item per child. Rows are 1-based, and _selected
 * records whether keyboard navigation has entered the list: Enter toggles it, MoveFocus then steps
 * through rows, and a clickable list reports its choice when the list is left.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelredex.GraphicsModel;
using ObdeNix.Controls;
using ObdeNix.Data;
using System.Windows.Input;

namespace ObdeNix.PelredexObjects.NativeBasic
{
    internal class PelredexNBList : PelredexNBObject
    {
        /// <summary>
        /// 1-based row sent by GetControlData; it is 0 when nothing is selected, since
        /// SelectedIndex is then -1.
        /// </summary>
        private int selectedRow;
        private PelredexListBox listBox;
        /// <summary>
        /// True while key navigation is inside the list; a clickable list raises no control event
        /// from selection changes while this is set.
        /// </summary>
        bool _selected = false;
        System.Windows.Media.Brush _borderBrush;
        System.Windows.Media.Brush _highlightBrush;

        protected ListModel LayoutModel
        {
            get { return _model as ListModel; }
        }

        public override void AddChild(PelredexCommand child)
        {
            PelredexNBObject child2 = child as PelredexNBObject;

            if (child2 == null)
                return;

            base.AddChild(child);

            //Add child to model
            LayoutModel.AddChild(child2.Model);
        }

        public PelredexNBList(PelredexUIColorScheme colorScheme)
            : base(PelredexCode.KCmdList)
        {
            // The Dark scheme uses a white border and a translucent white highlight; every other
            // scheme uses black and light gray.
            if (colorScheme == PelredexUIColorScheme.Dark)
            {
                _borderBrush = System.Windows.Media.Brushes.White;
                _highlightBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(76, 255, 255, 255));
            }
            else
            {
                _borderBrush = System.Windows.Media.Brushes.Black;
                _highlightBrush = System.Windows.Media.Brushes.LightGray;
            }

            _model = new ListModel();
		}

        public bool ExtendableFlag {get; set;}

        public bool ClickableFlag {get; set;}

        public bool SeparatorFlag {get; set;}

        public bool ExtensiveSeparatorFlag {get; set;}

        public PelredexOrientation Orientation {
            get { return LayoutModel.Orientation; }
            set { LayoutModel.Orientation = value; }
        }

        public PelredexDirection ScrollDirection {get; set;}

        public int BufferSize {get; set;}

        public int InitialFocus {get; set;}

        public override void Initialize (IDispatcher dispatcher)
        {
            base.Initialize (dispatcher);

            // Create a List Box
            listBox = new PelredexListBox ();
            listBox.Background = Background.GetBrush ();
            listBox.BorderThickness = new Thickness (0);

            // Set a new default orientation for the listBox
            if (Orientation == PelredexOrientation.Horizontal)
                listBox.Orientation = System.Windows.Controls.Orientation.Horizontal;
            else
                listBox.Orientation = System.Windows.Controls.Orientation.Vertical;
            
            // Prevent the list scrolling of its own, way before the item is totally displayed
            listBox.SetValue (ScrollViewer.CanContentScrollProperty, false);

            // Set the Padding for entire list box
            listBox.Padding = new Thickness (Padding.Left,Padding.Top, Padding.Right, Padding.Bottom);

            // Verify the initial focus sent
            if (InitialFocus > ChildrenCount)
                InitialFocus = 0;
            
            // InitialFocus is 1-based and is checked against ChildrenCount, so children must be
            // added before Initialize. Values above the count fall back to 0, and an extendable
            // list with no focus given starts at its last child. Example: with 5 children,
            // InitialFocus 9 becomes 0, then 5 if ExtendableFlag is set.
            if(InitialFocus == 0 && ExtendableFlag)
                InitialFocus = ChildrenCount;

            // Adding event to chane the selection
            listBox.SelectionChanged += listBox_SelectionChanged;
            listBox.Loaded += listBox_Loaded;
            // Replaces the system selection colors for this list box only, so selected items use
            // the scheme's highlight brush.
            listBox.Resources.Add(SystemColors.HighlightBrushKey, _highlightBrush);
            listBox.Resources.Add(SystemColors.ControlBrushKey, _highlightBrush);

            // Keyboard focus is tracked only in BasicMode; gaining it reports a capture unless
            // IsFocused says this control already has focus.
            if(this.BasicMode){

                listBox.LostKeyboardFocus +=listBox_LostKeyboardFocus;
                listBox.GotKeyboardFocus += listBox_GotKeyboardFocus;
            }
        }

        void listBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(!this.IsFocused()){
                if( _dispatcher==null )
                {
                    GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs (this));
                    return;
                }
                this._dispatcher.OnControlGotMouseCapture(this, new PelredexControlEventArgs(this));
            }

        }

        void listBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        void listBox_Loaded (object sender, RoutedEventArgs e)
        {
            // Setting SelectedIndex may raise SelectionChanged, which in BasicMode sets _selected,
            // so the previous value is restored to keep loading from entering the list. Clickable
            // lists only scroll and record the row, so loading sends no control event.
            if (InitialFocus > 0 && InitialFocus <= ChildrenCount) {
                listBox.ScrollIntoView(listBox.Items.GetItemAt(InitialFocus - 1));
                this.selectedRow = InitialFocus;
                if (!ClickableFlag) {
                    bool wasSelected = this._selected;
                    listBox.SelectedIndex = InitialFocus - 1;
                    this._selected = wasSelected;
                }
            }
        }

        void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedRow = listBox.SelectedIndex + 1;

            // Example: SelectedIndex 2 gives row 3. A clickable list that is not being navigated
            // reports each change at once; while it is navigated, changes only move the row, and
            // the event is sent when the list is left.
            if (ClickableFlag && !_selected) {
                if( _dispatcher==null )
                {
                    GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs (this));
                    return;
                }
                this._dispatcher.OnControlEvent(this , new PelredexControlEventArgs (this));
            }
            else if(this.BasicMode)
                this._selected = true;
        }

        public override System.Windows.FrameworkElement DrawControl()
        {
            if (Orientation != PelredexOrientation.Horizontal) {
                // Vertical items take the full inner width and the child's height plus its top and
                // bottom margins; horizontal items mirror this. Separators are a 1-pixel bottom or
                // right border.
                double actualWidth = (_model.MeasuredSize.Width - Padding.Left - Padding.Right).Norm();
                foreach (PelredexNBObject child in this) {
                    ListBoxItem item = new ListBoxItem {
                        Content = child.DrawControl()
                    };
                    item.ClipToBounds = true;
                    item.Width = actualWidth;
                    item.Height = child.Margin.Top + child.Model.MeasuredSize.Height + child.Margin.Bottom;
                    item.Padding = new Thickness(0);

                    if (SeparatorFlag) {

                        item.BorderThickness = new Thickness(0, 0, 0, 1);
                        item.BorderBrush = _borderBrush;
                    }

                    listBox.Items.Add(item);
                }
            }
            else {
                double actualHeigth = (_model.MeasuredSize.Height - Padding.Top - Padding.Bottom).Norm();

                foreach (PelredexNBObject child in this) {
                    ListBoxItem item = new ListBoxItem{
                        Content = child.DrawControl()
                    };
                    item.ClipToBounds = true;
                    item.Width = child.Margin.Left + child.Model.MeasuredSize.Width + child.Margin.Right;
                    item.Height = actualHeigth;
                    item.Padding = new Thickness(0);

                    if (SeparatorFlag) {
                        item.BorderThickness = new Thickness(0, 0, 1, 0);
                        item.BorderBrush = _borderBrush;
                    }

                    listBox.Items.Add(item);
                }
            }
            listBox.Width = _model.MeasuredSize.Width;
            listBox.Height = _model.MeasuredSize.Height;

            Canvas.SetLeft(listBox, _model.Position.X);
            Canvas.SetTop(listBox, _model.Position.Y);

            return listBox;
        }

		public override bool HasControlData()
        {
            return true;
        }

        public override byte[] GetControlData()
        {
            // Four bytes, low byte first: the control id, then the row. Example: id 0x0102 and row
            // 3 give 02 01 03 00.
            byte[] data = new byte[4];
            
            ushort listId = ControlId;
            ushort row = (ushort) selectedRow;

            data[0] = (byte) listId;
            data[1] = (byte) (listId>>8);
            data[2] = (byte) row;
            data[3] = (byte) (row>>8);

            return data;
        }
        
        public override void SetFocus()
        {
            listBox.HasPelredexFocus = true;
            base.SetFocus();
        }


        public override void RemoveFocus()
        {
            listBox.HasPelredexFocus = false;

            // Leaving while navigating hands keyboard focus to the nearest focusable ancestor of
            // the list box, or to none if there is none, and then reports the row for clickable
            // lists.
            if(_selected){
                FrameworkElement fElement = (FrameworkElement) this.listBox.Parent;

                // Searches for a focusable parent
                while( fElement!=null && ( (fElement!=null) && !fElement.Focusable ) )
                    fElement = (FrameworkElement) fElement.Parent;

                DependencyObject focusScope = FocusManager.GetFocusScope(this.listBox);
                FocusManager.SetFocusedElement(focusScope, fElement);

                _selected = false;
                if(ClickableFlag){
                    if( _dispatcher==null )
                    {
                        GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs (this));
                    }
                    else
                    {
                        this._dispatcher.OnControlEvent(this , new PelredexControlEventArgs (this));
                    }
                }

            }

            base.RemoveFocus();
        }

        public override void Enter() {
            if(!_selected){
                if (listBox.Items.Count > 0) {

                    // _selected is set before SelectedIndex changes, so the SelectionChanged
                    // raised below sends no control event even for a clickable list. An empty list
                    // is left as it is.
                    _selected = true;
                    listBox.Focus();

                    // Clamping puts a list with nothing selected (-1) on its first item.
                    int selectedIndex = listBox.SelectedIndex;
                    if (selectedIndex < 0)
                        selectedIndex = 0;
                    if (selectedIndex >= listBox.Items.Count)
                        selectedIndex = listBox.Items.Count - 1;

                    listBox.SelectedIndex = selectedIndex;

                    listBox.ScrollIntoView(listBox.SelectedItem);
                }
            
            }else{

                // A second Enter leaves navigation the same way RemoveFocus does, then reports the
                // row.
                FrameworkElement fElement = (FrameworkElement) this.listBox.Parent;

                // Searches for a focusable parent
                while( fElement!=null && ( (fElement!=null) && !fElement.Focusable ) )
                    fElement = (FrameworkElement) fElement.Parent;

                DependencyObject focusScope = FocusManager.GetFocusScope(this.listBox);
                FocusManager.SetFocusedElement(focusScope, fElement);

                _selected = false;

                if(ClickableFlag){
                    if( _dispatcher==null )
                    {
                        GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs (this));
                        return;
                    }
                    this._dispatcher.OnControlEvent(this , new PelredexControlEventArgs (this));
                }
            }

        }

        public override PelredexNBObject MoveFocus(FocusNavigationDirection direction) {

            // While navigating, Up and Down move one row, clamped to the first and last item, and
            // focus stays on this list; other directions keep the row. Example: Up on row 1 stays
            // on row 1. Outside navigation, the base class decides where focus goes.
            if(_selected){
                int selectedIndex = listBox.SelectedIndex;

                switch (direction) {
                    case FocusNavigationDirection.Down:
                        selectedIndex++;
                        break;
                    case FocusNavigationDirection.Up:
                        selectedIndex--;
                        break;
                }

                if (selectedIndex < 0)
                    selectedIndex = 0;
                if (selectedIndex >= listBox.Items.Count)
                    selectedIndex = listBox.Items.Count - 1;

                listBox.SelectedIndex = selectedIndex;

                listBox.ScrollIntoView(listBox.SelectedItem);
                return this;
            }else
                return base.MoveFocus(direction);
        }

        public override FrameworkElement GetObject()
        {
            return listBox;
        }

        public void SetPosition(ushort position){

            // Takes a 0-based position. Clickable lists select the row with the handler detached,
            // so no control event is sent; other lists only scroll and record the row. A position
            // of 65535 wraps to 0 and is ignored.
            position++; // To number in the range between 1 and count

            if(position > 0 && position <= ChildrenCount){

                listBox.ScrollIntoView(listBox.Items.GetItemAt(position - 1));

                if (ClickableFlag) {
                    listBox.SelectionChanged -= listBox_SelectionChanged;
                    listBox.SelectedIndex = position - 1;
                    listBox.SelectionChanged += listBox_SelectionChanged;
                }
                this.selectedRow = position;
            }
        }
    }
}
