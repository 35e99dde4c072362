/*
 * Wraps a PelredexCheckBox as a NativeBasic object whose checked state lives in Flag. Flag holds
 * the state before Initialize creates the WPF check box. After every click or Enter it is copied
 * back from the box, so GetControlData can report it as three bytes. Clicks always report a
 * capture, but the control event is raised only when Clickable is set. As with the other leaf
 * controls, the LeafModel calls Measure, which needs the check box built by Initialize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObdeNix.Controls;
using ObdeNix.Data;


namespace ObdeNix.PelredexObjects.NativeBasic
{
    class PelredexNBCheckBox : PelredexNBObject
    {
        /// <summary>
        /// Null until Initialize runs. SetChecked checks for that case and then stores only Flag.
        /// </summary>
        PelredexCheckBox _checkBox;
        PelredexUIColorScheme _colorScheme;

        #region Constructors
        public PelredexNBCheckBox(PelredexUIColorScheme colorScheme)
            : base(PelredexCode.KCmdCheckBox)
        {
            if (colorScheme == PelredexUIColorScheme.Dark)
            {
                ForegroundColor = new PelredexColorBrush(255, 255, 255);
            }
            else
            {
                ForegroundColor = new PelredexColorBrush(0, 0, 0);
            }
            Background = new PelredexColorBrush(0, 0, 0, 0);
            // The box starts unchecked with 12-point text. Initialize later replaces a size of 0
            // with 18.
            Flag = false;
            FontSize = 12;
            _colorScheme = colorScheme;
            _model = new Pelredex.GraphicsModel.LeafModel(Measure);
        }

        public PelredexNBCheckBox()
            : this(PelredexUIColorScheme.None)
        { }
        #endregion

        #region Properties

        public PelredexBrush ForegroundColor { get; set; }

        public PelredexTextAlign TextAlign { get; set; }

        public PelredexFontFamily FontFamily { get; set; }

        public ushort FontSize { get; set; }

        public PelredexFontStyle FontStyle { get; set; }

        public string Text { get; set; }

        public bool Flag { get; set; }

        public bool Clickable { get; set; }

        #endregion

        #region PelredexNBObject functions.

        public override void Initialize(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;

            _checkBox = new PelredexCheckBox();
            // Unlike the button, only Light gets the light look here. None and Dark keep the
            // default.
            if (_colorScheme == PelredexUIColorScheme.Light)
            {
                _checkBox.IsLightScheme = true;
            }

            _checkBox.Background = Background.GetBrush();
            _checkBox.Foreground = ForegroundColor.GetBrush();
            _checkBox.Padding = new Thickness(Padding.Left, Padding.Top, Padding.Right, Padding.Bottom);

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

            _checkBox.FontFamily = new System.Windows.Media.FontFamily(fontFamily);

            switch (FontStyle)
            {
                case PelredexFontStyle.BoldItalic:
                case PelredexFontStyle.BoldItalicUnderlined:
                    _checkBox.FontStyle = FontStyles.Italic;
                    _checkBox.FontWeight = FontWeights.Bold;
                    break;
                case PelredexFontStyle.Italic:
                case PelredexFontStyle.ItalicUnderlined:
                    _checkBox.FontStyle = FontStyles.Italic;
                    break;
                case PelredexFontStyle.Bold:
                case PelredexFontStyle.BoldUnderlined:
                    _checkBox.FontWeight = FontWeights.Bold;
                    break;
            }

            // The 18 is written back to the property, so a 0 set before Initialize reads as 18
            // afterwards.
            if (FontSize == 0)
            {
               FontSize = 18;        // make sure it is not zero
            }

            _checkBox.FontSize = FontSize;

            _checkBox.Content = Text;
            // Flag, possibly set earlier through SetChecked, becomes the initial checked state.
            _checkBox.IsChecked = Flag;

            _checkBox.Click += _checkBox_Click;


        }

        internal Pelredex.GraphicsModel.PelredexSize Measure(Pelredex.GraphicsModel.PelredexSize size)
        {
            // Same rule as the other leaves: a dimension below 0.5 means unbounded. For example, 0
            // by 0 measures the box at its natural size.
            double width = size.Width < 0.5 ? double.PositiveInfinity : size.Width;
            double height = size.Height < 0.5 ? double.PositiveInfinity : size.Height;
            _checkBox.Measure(new Size(width, height));
            System.Windows.Size contentSize = _checkBox.DesiredSize;
            return new Pelredex.GraphicsModel.PelredexSize(contentSize.Width, _checkBox.DesiredSize.Height);
        }

        void _checkBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_dispatcher != null)
            {
                _dispatcher.OnControlGotMouseCapture(this, new PelredexControlEventArgs(this));
            }
            else
            {
                GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs(this));
            }
        }


        void _checkBox_Click(object sender, RoutedEventArgs e)
        {
            // Flag is synced from the box before anything is reported, so whoever handles the
            // event sees the new state.
            Flag = _checkBox.IsChecked.Value;
            if (_dispatcher != null)
            {
                _dispatcher.OnControlGotMouseCapture(this, new PelredexControlEventArgs(this));
                // Capture is reported on every click. The control event is raised only for
                // Clickable boxes.
                if (Clickable)
                {
                    _dispatcher.OnControlEvent(this, new PelredexControlEventArgs(this));
                }
            }
            else
            {
                GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs(this));
                if (Clickable)
                {
                    GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Create and return a WPF control drawing this object.
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement DrawControl()
        {
            _checkBox.Width = _model.MeasuredSize.Width;
            _checkBox.Height = _model.MeasuredSize.Height;
            Canvas.SetLeft(_checkBox, _model.Position.X);
            Canvas.SetTop(_checkBox, _model.Position.Y);
            return _checkBox;
        }

        public override bool HasControlData()
        {
            return true;
        }

        /// <summary>
        /// Byte layout is the control id low byte, then its high byte, then 1 if checked or 0 if
        /// not. Example: ControlId 0x0102 with Flag true gives {0x02, 0x01, 0x01}.
        /// </summary>
        public override byte[] GetControlData()
        {
            byte[] retBytes = new byte[3];
            ushort ctrlId = ControlId;
            byte val = 0;
            if (Flag)
            {
                val = 1;
            }

            retBytes[0] = (byte)ctrlId;
            retBytes[1] = (byte)(ctrlId >> 8);

            retBytes[2] = val;

            return retBytes;
        }

        public override void SetFocus()
        {
            _checkBox.HasPelredexFocus = true;
            base.SetFocus();
        }

        public override void RemoveFocus()
        {
            _checkBox.HasPelredexFocus = false;
            base.RemoveFocus();
        }

        public override void Enter()
        {
            // Enter toggles the box itself and keeps Flag in step. Unlike a click, it reports no
            // capture, and it raises the event only when Clickable is set.
            _checkBox.IsChecked = !_checkBox.IsChecked.Value;
            Flag = _checkBox.IsChecked.Value;

            if (Clickable)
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
        }

        /// <summary>
        ///  If this object is registered, return the framework element associated with it.
        ///  If not, return null.
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement GetObject()
        {
            return _checkBox;
        }
        #endregion

        /// <summary>
        /// SetChecked() is available to applications. allows the bool value to be set
        /// even efore the control is contructed.
        /// </summary>
        /// <param name="chk"></param>
        public void SetChecked(bool chk)
        {
            // Flag is stored first so that Initialize picks it up if the control does not exist
            // yet.
            Flag = chk;
            if (_checkBox != null)
            {
                _checkBox.IsChecked = chk;
            }
        }
    }
}
