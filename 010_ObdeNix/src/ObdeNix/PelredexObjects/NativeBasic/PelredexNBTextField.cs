/*
 * Wraps a custom text-field control as a leaf in the Pelredex layout model. The constructor picks
 * colors from the scheme and hands Measure to a LeafModel. Initialize then builds the control from
 * the public properties and attaches keyboard and focus handlers. Layout calls Measure, and
 * DrawControl places the control on a Canvas. Initialize must run first, because Measure,
 * DrawControl, GetControlData, setText and the focus methods all use _textField. The _selected
 * flag is shared by the event handlers, Enter, RemoveFocus and IsEdited to track whether the field
 * is being edited.
 */
namespace ObdeNix.PelredexObjects.NativeBasic
{
    using Pelredex.GraphicsModel;
    using System;
    using System.Text;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;
    using ObdeNix.Data;
    using System.Windows.Input;

    class PelredexNBTextField : PelredexNBObject
    {
        /// <summary>
        /// Created in Initialize and null before it; every later member that touches the control
        /// relies on that call having happened.
        /// </summary>
        ObdeNix.Controls.PelredexTextField _textField;
        /// <summary>
        /// True while the field counts as being edited. It is set by mouse capture, keyboard focus
        /// and the first Enter, and cleared by lost focus, Return, RemoveFocus and a second Enter.
        /// </summary>
        bool _selected;
        /// <summary>
        /// Kept only so Initialize can mark the control as light-scheme after construction.
        /// </summary>
        PelredexUIColorScheme _colorScheme;
        /// <summary>
        /// Set when Shift goes down and cleared when it comes up; in numeric modes the digit keys
        /// are suppressed while it is set.
        /// </summary>
        bool _shiftPressed;
        
        /// <summary>
        /// Only Dark gets a white foreground; every other scheme, None included, gets black.
        /// Measure is passed to the LeafModel as its measuring callback.
        /// </summary>
        public PelredexNBTextField(PelredexUIColorScheme colorScheme):base(PelredexCode.KCmdTextField)
        {
            if (colorScheme == PelredexUIColorScheme.Dark)
            {
                this.ForegroundColor = new PelredexColorBrush(255, 255, 255);
            }
            else
            {
                this.ForegroundColor = new PelredexColorBrush(0, 0, 0);
            }
            this.Background = new PelredexColorBrush(0, 0, 0, 0);
            _colorScheme = colorScheme;
            this._model = new LeafModel(Measure);
        }

        public PelredexNBTextField() : this(PelredexUIColorScheme.None)
        {

        }

        public PelredexBrush ForegroundColor { get; set; }

        public PelredexTextAlign TextAlign { get; set; }

        public PelredexFontFamily FontFamily { get; set; }

        public int FontSize { get; set; }

        public PelredexFontStyle FontStyle { get; set; }

        public bool Clickable { get; set; }
        public bool AutoSelection { get; set; }
        public PelredexInputMode InputMode { get; set; }
        /// <summary>
        /// With PromptFlag set this becomes placeholder text rather than content; the property is
        /// only read in Initialize, so later edits do not reach the control.
        /// </summary>
        public string Text { get; set; }
        public bool PromptFlag { get; set; }

        public bool SingleLine { get; set; }

        /// <summary>
        /// Copies the property values into a new control, so properties changed after this call
        /// have no effect on what is shown.
        /// </summary>
        public override void Initialize(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _textField = new ObdeNix.Controls.PelredexTextField();
            _textField.Background = Background.GetBrush();
            _textField.Foreground = ForegroundColor.GetBrush();
            
            if (_colorScheme == PelredexUIColorScheme.Light)
            {
                _textField.IsLightScheme = true;
            }

            _textField.CaretBrush = ForegroundColor.GetBrush();
            _textField.Padding = new System.Windows.Thickness(Padding.Left, Padding.Top, Padding.Right, Padding.Bottom);

            // Values other than the three listed leave the control's default alignment.
            switch (TextAlign)
            {
                case PelredexTextAlign.Left:
                    _textField.TextAlignment = TextAlignment.Left;
                    break;
                case PelredexTextAlign.Center:
                    _textField.TextAlignment = TextAlignment.Center;
                    break;
                case PelredexTextAlign.Right:
                    _textField.TextAlignment = TextAlignment.Right;
                    break;
            }

            string fontFamily;
            // Any unrecognised family falls back to Arial.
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
            _textField.FontFamily = new System.Windows.Media.FontFamily(fontFamily);

            // Each underlined variant gets the same style and weight as its plain counterpart; no
            // underline is applied here, and other values keep the control defaults.
            switch (FontStyle)
            {
                case PelredexFontStyle.BoldItalic:
                case PelredexFontStyle.BoldItalicUnderlined:
                    _textField.FontStyle = FontStyles.Italic;
                    _textField.FontWeight = FontWeights.Bold;
                    break;
                case PelredexFontStyle.Italic:
                case PelredexFontStyle.ItalicUnderlined:
                    _textField.FontStyle = FontStyles.Italic;
                    break;
                case PelredexFontStyle.Bold:
                case PelredexFontStyle.BoldUnderlined:
                    _textField.FontWeight = FontWeights.Bold;
                    break;
            }

            _textField.FontSize = (double)FontSize;

            _textField.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            // As a prompt, the text is shown as an italic placeholder at 90% of the font size
            // (FontSize 20 gives 18), and the field content stays empty.
            if (PromptFlag)
            {
                _textField.PlaceholderContent = Text;
                _textField.PlaceholderFontFamily = _textField.FontFamily;
                _textField.PlaceholderFontStyle = FontStyles.Italic;
                _textField.PlaceholderFontSize = _textField.FontSize * 0.9;
                _textField.PlaceholderForeground = _textField.Foreground;
            }
            else
            {
                _textField.Text = Text;
            }

            _textField.KeyUp += new KeyEventHandler(_textField_KeyUp);
            _textField.KeyDown += new KeyEventHandler(_textField_KeyDown);
            _textField.LostFocus += new RoutedEventHandler(_textField_LostFocus);
            _textField.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(_textField_GotKeyboardFocus);
            _textField.GotMouseCapture += new MouseEventHandler(_textField_GotMouseCapture);

            // The clear button is only enabled for auto-selecting fields that are not prompts.
            if (AutoSelection && !PromptFlag)
            {
                _textField.IsClearButtonActive = true;
            }

            if (SingleLine)
            {
                _textField.MaxLines = 1;
            }
        }

        /// <summary>
        /// Width or height below 0.5 is treated as unconstrained. For example, 0 x 40 measures with
        /// infinite width and a height of 40. The result is the control's desired size.
        /// </summary>
        public PelredexSize Measure(PelredexSize size)
        {
            double width = size.Width < 0.5 ? double.PositiveInfinity : size.Width;
            double height = size.Height < 0.5 ? double.PositiveInfinity : size.Height;

            _textField.Measure(new System.Windows.Size(width, height));
            System.Windows.Size desiredSize = _textField.DesiredSize;

            return new PelredexSize(desiredSize.Width, _textField.DesiredSize.Height);
        }

        /// <summary>
        /// Always announces the end of editing. It reports a control event only for clickable
        /// fields that are not being removed, going through the dispatcher when one was given and
        /// through GlobalEvents otherwise.
        /// </summary>
        void _textField_LostFocus(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("Lost focus");
            GlobalEvents.FireEvent("End edition", new PelredexControlEventArgs(this));

            if (Clickable && !Removing)
            {
                if (_dispatcher == null)
                {
                    GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs(this));
                }
                else
                {
                    _dispatcher.OnControlEvent(this, new PelredexControlEventArgs(this));
                }
            }

            _selected = false;
        }

        void _textField_GotMouseCapture(object sender, MouseEventArgs e)
        {
            _selected = true;
            if (AutoSelection)
            {
                _textField.SelectAll();
            }
        }

        /// <summary>
        /// Announces the start of editing. In BasicMode it reports a capture only while _selected
        /// is still false, so focus that arrives after mouse capture or Enter has set the flag is
        /// not reported twice.
        /// </summary>
        void _textField_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            GlobalEvents.FireEvent("Begin edition", new PelredexControlEventArgs(this));
            if (AutoSelection)
            {
                _textField.SelectAll();
            }

            if (this.BasicMode && !_selected)
            {
                if (_dispatcher == null)
                {
                    GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs(this));
                }
                else
                {
                    _dispatcher.OnControlGotMouseCapture("Control got capture", new PelredexControlEventArgs(this));
                }
            }

            _selected = true;
        }

        /// <summary>
        /// Return ends editing by walking up the parent chain to the first focusable ancestor and
        /// making it the focused element of the field's focus scope.
        /// </summary>
        void _textField_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:

                    System.Console.WriteLine("Return");
                    FrameworkElement visitor = (FrameworkElement)_textField.Parent;
                    while (visitor != null && visitor != null && !((IInputElement)visitor).Focusable)
                    {
                        visitor = (FrameworkElement)visitor.Parent;
                    }

                    DependencyObject scope = FocusManager.GetFocusScope(_textField);
                    FocusManager.SetFocusedElement(scope, visitor);
                    _selected = false;
                    break;
                case Key.LeftShift:
                case Key.RightShift:
                    _shiftPressed = false;
                    break;
            }
        }

        /// <summary>
        /// In Numeric and SecureNumeric modes, only Return, the top-row and keypad digits and Shift
        /// pass through; every other key is marked handled and so dropped. Digits are also dropped
        /// while Shift is held. Logging of the key is skipped for SecureNumeric.
        /// </summary>
        void _textField_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.InputMode != PelredexInputMode.SecureNumeric)
            {
                System.Console.WriteLine(e.Key);
            }
            if (this.InputMode == PelredexInputMode.Numeric || this.InputMode == PelredexInputMode.SecureNumeric)
            {
                switch (e.Key)
                {
                    case Key.Return:
                    case Key.D0:
                    case Key.D1:
                    case Key.D2:
                    case Key.D3:
                    case Key.D4:
                    case Key.D5:
                    case Key.D6:
                    case Key.D7:
                    case Key.D8:
                    case Key.D9:
                    case Key.NumPad0:
                    case Key.NumPad1:
                    case Key.NumPad2:
                    case Key.NumPad3:
                    case Key.NumPad4:
                    case Key.NumPad5:
                    case Key.NumPad6:
                    case Key.NumPad7:
                    case Key.NumPad8:
                    case Key.NumPad9:
                        if (_shiftPressed)
                        {
                            e.Handled = true;
                        }
                        break;
                    case Key.LeftShift:
                    case Key.RightShift:
                        _shiftPressed = true;
                        break;
                    default:
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the size and position the layout model stored, so Measure must have run through the
        /// model first.
        /// </summary>
        public override FrameworkElement DrawControl()
        {
            _textField.Width = _model.MeasuredSize.Width;
            _textField.Height = _model.MeasuredSize.Height;
            Canvas.SetLeft(_textField, _model.Position.X);
            Canvas.SetTop(_textField, _model.Position.Y);

            return _textField;
        }

        public override bool HasControlData()
        {
            return true;
        }

        /// <summary>
        /// Produces bytes 0-1 for the control id, then bytes 2-3 for the character count, both low
        /// byte first, followed by UTF-16LE text. For example, id 0x0102 with "Hi" gives 02 01 02
        /// 00 48 00 69 00, which is 2*2+4 = 8 bytes. The count keeps only the low 16 bits.
        /// </summary>
        public override byte[] GetControlData()
        {
            string text = _textField.Text;
            byte[] ret = new byte[text.Length * 2 + 4];
            ushort controlId = ControlId;
            ushort textLength = (ushort)text.Length;
            byte[] messageChar = System.Text.Encoding.Unicode.GetBytes(text);
            ret[0] = (byte)controlId;
            ret[1] = (byte)(controlId >> 8);
            ret[2] = (byte)textLength;
            ret[3] = (byte)(textLength >> 8);
            System.Array.Copy(messageChar, 0, ret, 4, messageChar.Length);
            return ret;
        }

        public override void SetFocus()
        {
            _textField.HasPelredexFocus = true;
            base.SetFocus();
        }

        /// <summary>
        /// If the field is being edited, focus is moved to the nearest focusable ancestor, as with
        /// Return, before the Pelredex focus flag is cleared.
        /// </summary>
        public override void RemoveFocus()
        {
            if (_selected)
            {
                FrameworkElement visitor = (FrameworkElement)_textField.Parent;
                while (visitor != null && visitor != null && !((IInputElement)visitor).Focusable)
                {
                    visitor = (FrameworkElement)visitor.Parent;
                }

                DependencyObject scope = FocusManager.GetFocusScope(_textField);
                FocusManager.SetFocusedElement(scope, visitor);
                _selected = false;
            }
            _textField.HasPelredexFocus = false;
            base.RemoveFocus();
        }

        /// <summary>
        /// Toggles editing. When not editing, the call focuses the control; when editing, it hands
        /// focus back to the nearest focusable ancestor.
        /// </summary>
        public override void Enter()
        {
            System.Console.WriteLine("Enter");
            if (!_selected)
            {
                _textField.Focus();
                _selected = true;
            }
            else
            {
                FrameworkElement visitor = (FrameworkElement)_textField.Parent;
                while (visitor != null && visitor != null && !((IInputElement)visitor).Focusable)
                {
                    visitor = (FrameworkElement)visitor.Parent;
                }

                DependencyObject scope = FocusManager.GetFocusScope(_textField);
                FocusManager.SetFocusedElement(scope, visitor);
                _selected = false;
                System.Console.WriteLine("Enter deselect");
            }
        }

        public override FrameworkElement GetObject()
        {
            return _textField;
        }

        public override bool IsEdited()
        {
            return _selected;
        }

        /// <summary>
        /// Writes the control directly, bypassing the Text property; this is only valid after
        /// Initialize.
        /// </summary>
        public void setText(string text)
        {
            _textField.Text = text;
        }
    }
}
