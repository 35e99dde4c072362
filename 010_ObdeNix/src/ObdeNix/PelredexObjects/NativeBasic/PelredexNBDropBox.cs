/*
 * Wraps a PelredexComboBox as a NativeBasic drop-down list whose chosen index lives in Position.
 * The _selected flag tracks whether the user is in the middle of choosing. In BasicMode, focus is
 * pushed off the box unless _selected is set; Enter opens the list and toggles the flag; and
 * MoveFocus keeps focus here while the flag is set. Closing the list copies the index into
 * Position and raises the control event for Clickable boxes. GetControlData reports the id and
 * Position as four bytes. Measure, used by the LeafModel, needs the combo box that Initialize
 * builds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObdeNix.Controls;
using ObdeNix.Data;


namespace ObdeNix.PelredexObjects.NativeBasic
{
    class PelredexNBDropBox : PelredexNBObject
    {
        PelredexComboBox _comboBox;
        PelredexUIColorScheme _colorScheme;
        /// <summary>
        /// Background for the open list: black for Dark, white for Light and None.
        /// </summary>
        Brush _dropDownBrush;
        /// <summary>
        /// True while a selection is in progress. It is set by the first mouse-down or by Enter,
        /// and cleared by a second Enter or, in BasicMode, when the list closes.
        /// </summary>
        bool _selected;

        #region Constructors
        public PelredexNBDropBox(PelredexUIColorScheme colorScheme)
            : base(PelredexCode.KCmdDropBox)
        {
            if (colorScheme == PelredexUIColorScheme.Dark)
            {
                ForegroundColor = new PelredexColorBrush(255, 255, 255);
                Background = new PelredexColorBrush(0, 0, 0, 0);
                _dropDownBrush = Brushes.Black;
            }
            else
            {
                ForegroundColor = new PelredexColorBrush(0, 0, 0);
                Background = new PelredexColorBrush(0, 0, 0, 0);
                _dropDownBrush = Brushes.White;
            }
            _colorScheme = colorScheme;
            _model = new Pelredex.GraphicsModel.LeafModel(Measure);
        }

        public PelredexNBDropBox()
            : this(PelredexUIColorScheme.None)
        { }
        #endregion

        #region Properties

        public PelredexBrush ForegroundColor { get; set; }

        public PelredexTextAlign TextAlign { get; set; }

        public PelredexFontFamily FontFamily { get; set; }

        public ushort FontSize { get; set; }

        public PelredexFontStyle FontStyle { get; set; }

        public bool Clickable { get; set; }

        /// <summary>
        /// Zero-based item index. Initialize copies it into SelectedIndex, and DropDownClosed
        /// copies it back.
        /// </summary>
        public ushort Position { get; set; }

        public string[] Items { get; set; }

        #endregion

        #region PelredexNBObject functions.

        public override void Initialize(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;

            _comboBox = new PelredexComboBox();
            // Only Light gets the light look.
            if (_colorScheme == PelredexUIColorScheme.Light)
            {
                _comboBox.IsLightScheme = true;
            }

            _comboBox.DropDownBrush = _dropDownBrush;
            _comboBox.Background = Background.GetBrush();
            _comboBox.Foreground = ForegroundColor.GetBrush();
            _comboBox.Padding = new Thickness(Padding.Left, Padding.Top, Padding.Right, Padding.Bottom);

            string fontFamily = "";
            switch (FontFamily)
            {
                case PelredexFontFamily.Arial:
                    fontFamily = "Arial";
                    break;
                case PelredexFontFamily.Times:
                    fontFamily = "Times New Roman";
                    break;
                case PelredexFontFamily.Courier:
                    fontFamily = "Courier";
                    break;
                default:
                    fontFamily = "Arial";
                    break;
            }

            _comboBox.FontFamily = new System.Windows.Media.FontFamily(fontFamily);

            switch (FontStyle)
            {
                case PelredexFontStyle.BoldItalic:
                case PelredexFontStyle.BoldItalicUnderlined:
                    _comboBox.FontStyle = FontStyles.Italic;
                    _comboBox.FontWeight = FontWeights.Bold;
                    break;
                case PelredexFontStyle.Italic:
                case PelredexFontStyle.ItalicUnderlined:
                    _comboBox.FontStyle = FontStyles.Italic;
                    break;
                case PelredexFontStyle.Bold:
                case PelredexFontStyle.BoldUnderlined:
                    _comboBox.FontWeight = FontWeights.Bold;
                    break;
            }


            _comboBox.FontSize = FontSize;

            // Items and Position must be set before Initialize to take effect. A null Items leaves
            // the list empty.
            _comboBox.ItemsSource = Items;
            _comboBox.SelectedIndex = (int)Position;

            // In BasicMode the box keeps focus only after a mouse click. Focus arriving any other
            // way is passed on in _comboBox_GotFocus.
            if (BasicMode)
            {
                _comboBox.PreviewMouseDown += _comboBox_PreviewMouseDown;
                _comboBox.GotFocus += _comboBox_GotFocus;
            }

            _comboBox.DropDownClosed += _comboBox_DropDownClosed;

            // Set special brushes so that the highlight colors match our theme.
            if (_colorScheme == PelredexUIColorScheme.Dark)
            {
                // Highlight is white at alpha 76 of 255 (about 30 percent) on Dark, and at 127
                // (about 50 percent) otherwise.
                _comboBox.Resources.Add(SystemColors.HighlightBrushKey,
                    new SolidColorBrush(Color.FromArgb(76, 255, 255, 255)));
            }
            else
            {
                _comboBox.Resources.Add(SystemColors.HighlightBrushKey,
                    new SolidColorBrush(Color.FromArgb(127, 255, 255, 255)));
            }
            // Highlighted items keep the normal foreground colour instead of the system highlight
            // text colour.
            _comboBox.Resources.Add(SystemColors.HighlightTextBrushKey,
                _comboBox.Foreground);
        }

        void _comboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus that did not come from a click, such as tabbing in, is moved to the nearest
            // focusable ancestor in the box's focus scope, or cleared if there is none.
            if (!_selected)
            {

                FrameworkElement parent = (FrameworkElement)_comboBox.Parent;
                while (parent != null && parent != null && parent.Focusable == false)
                {
                    parent = (FrameworkElement)parent.Parent;
                }

                DependencyObject scope = FocusManager.GetFocusScope(_comboBox);
                FocusManager.SetFocusedElement(scope, parent);
            }
        }

        void _comboBox_DropDownClosed(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen. In an unchecked context, the cast stores
            // that as 65535.
            Position = (ushort)_comboBox.SelectedIndex;
            // No event is raised while the base object's Removing flag is set.
            if (Clickable && !Removing)
            {
                if (_dispatcher != null)
                {
                    _dispatcher.OnControlEvent(this, new PelredexControlEventArgs(this));
                }
                else
                {
                    GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs(this));
                }
            }

            // In BasicMode, closing the list ends the selection. Focus returns to the nearest
            // focusable ancestor, and _selected is cleared so the next click reports capture
            // again.
            if (BasicMode)
            {
                FrameworkElement parent = (FrameworkElement)_comboBox.Parent;
                while (parent != null && parent != null && parent.Focusable == false)
                {
                    parent = (FrameworkElement)parent.Parent;
                }

                DependencyObject scope = FocusManager.GetFocusScope(_comboBox);
                FocusManager.SetFocusedElement(scope, parent);
                _selected = false;
            }

        }

        void _comboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first mouse-down of a selection reports capture. Setting _selected here
            // also lets the focus change caused by the same click stay on the box.
            if (!_selected)
            {
                if (_dispatcher == null)
                {
                    GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs(this));
                }
                else
                {
                    _dispatcher.OnControlGotMouseCapture(this, new PelredexControlEventArgs(this));
                }
                _selected = true;
            }
        }

        public Pelredex.GraphicsModel.PelredexSize Measure(Pelredex.GraphicsModel.PelredexSize size)
        {
            // A dimension below 0.5 means unbounded, as in the other leaves.
            double width = size.Width < 0.5 ? double.PositiveInfinity : size.Width;
            double height = size.Height < 0.5 ? double.PositiveInfinity : size.Height;
            _comboBox.Measure(new Size(width, height));
            Size contentSize = _comboBox.DesiredSize;
            return new Pelredex.GraphicsModel.PelredexSize(contentSize.Width, _comboBox.DesiredSize.Height);
        }

        void _comboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _selected = false;
        }

        void _comboBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _selected = true;
            _comboBox.IsDropDownOpen = true;

            if (_dispatcher != null)
            {
                _dispatcher.OnControlGotMouseCapture(this, new PelredexControlEventArgs(this));
            }
            else
            {
                GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs(this));
            }
        }

        /// <summary>
        /// Create and return a WPF control drawing this object.
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement DrawControl()
        {
            _comboBox.Width = _model.MeasuredSize.Width;
            _comboBox.Height = _model.MeasuredSize.Height;
            Canvas.SetLeft(_comboBox, _model.Position.X);
            Canvas.SetTop(_comboBox, _model.Position.Y);
            return _comboBox;
        }

        public override bool HasControlData()
        {
            return true;
        }

        public override byte[] GetControlData()
        {
            // Byte layout is id low, id high, Position low, Position high. Example: ControlId 5
            // with Position 3 gives {5, 0, 3, 0}.
            byte[] retBytes = new byte[4];
            ushort ctrlId = ControlId;
            ushort val = Position;

            retBytes[0] = (byte)ctrlId;
            retBytes[1] = (byte)(ctrlId >> 8);

            retBytes[2] = (byte)val;
            retBytes[3] = (byte)(val >> 8);

            return retBytes;
        }

        public override void SetFocus()
        {
            _comboBox.HasPelredexFocus = true;
            base.SetFocus();
        }

        public override void RemoveFocus()
        {
            _comboBox.HasPelredexFocus = false;
            base.RemoveFocus();
        }

        public override void Enter()
        {
            // The first Enter focuses the box and opens the list. The next Enter only clears
            // _selected and does not close the list itself.
            if (!_selected)
            {
                _comboBox.Focus();
                _comboBox.IsDropDownOpen = true;
                _selected = true;
            }
            else
            {
                _selected = false;
            }
        }

        public override PelredexNBObject MoveFocus(FocusNavigationDirection direction)
        {
            if (this._selected)			//don't move focus to the next control if it's in selecting
                return this;
            else
                return base.MoveFocus(direction);
        }

        /// <summary>
        ///  If this object is registered, return the framework element associated with it.
        ///  If not, return null.
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement GetObject()
        {
            return _comboBox;
        }

        public void SetPosition(ushort position)
        {
            // This changes only the combo box; Position is updated only by DropDownClosed.
            // Initialize must run first, because _comboBox is null until then.
            _comboBox.SelectedIndex = (int)position;
        }
        #endregion
    }
}
