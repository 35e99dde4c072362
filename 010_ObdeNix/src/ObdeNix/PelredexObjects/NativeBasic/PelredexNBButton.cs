/*
 * Wraps a PelredexButton as a NativeBasic object. The constructor picks defaults from the colour
 * scheme, Initialize builds, styles and hooks up the WPF button, and DrawControl sizes and places
 * it. The LeafModel created in the constructor calls back into Measure, which reads _button, so
 * Initialize has to run before the model measures or draws. Clicks, keyboard focus in BasicMode,
 * and Enter are reported to the IDispatcher when one was given, and otherwise through GlobalEvents
 * under string event names.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObdeNix.Controls;
using ObdeNix.Data;


namespace ObdeNix.PelredexObjects.NativeBasic
{
    class PelredexNBButton : PelredexNBObject
    {
        /// <summary>
        /// Created in Initialize and reused by every later DrawControl and GetObject call. It is
        /// null until then.
        /// </summary>
        PelredexButton _button;
        /// <summary>
        /// Kept so that Initialize, which runs later, can choose the light or dark button look.
        /// </summary>
        PelredexUIColorScheme _colorScheme;
        #region Constructors
        public PelredexNBButton(PelredexUIColorScheme colorScheme)
            : base(PelredexCode.KCmdButton)
        {
            // Only Dark gets white text. Light and None both get black.
            if (colorScheme == PelredexUIColorScheme.Dark)
            {
                ForegroundColor = new PelredexColorBrush(255, 255, 255);
            }
            else
            {
                ForegroundColor = new PelredexColorBrush(0, 0, 0);
            }
            // The background is an all-zero colour brush, and text is centred by default.
            Background = new PelredexColorBrush(0, 0, 0, 0);
            _colorScheme = colorScheme;
            TextAlign = PelredexTextAlign.Center;
            // Measure is passed as the model's measuring callback, so layout of this leaf depends
            // on the live WPF button.
            _model = new Pelredex.GraphicsModel.LeafModel(Measure);
        }

        public PelredexNBButton()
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

        public bool SingleLine { get; set; }

        #endregion

        #region PelredexNBObject functions.

        public override void Initialize(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;

            _button = new PelredexButton();
            // Every scheme except Dark, including None, uses the light button look.
            if (_colorScheme != PelredexUIColorScheme.Dark)
            {
                _button.IsLightScheme = true;
            }
            _button.Background = Background.GetBrush();
            _button.Foreground = ForegroundColor.GetBrush();
            _button.Padding = new Thickness(Padding.Left, Padding.Top, Padding.Right, Padding.Bottom);

            switch (TextAlign)
            {
                case PelredexTextAlign.Left:
                    _button.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                    break;
                case PelredexTextAlign.Center:
                    _button.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    break;
                case PelredexTextAlign.Right:
                    _button.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    break;
            }

            string fontFamily = "";
            // Any unlisted family value falls back to Arial, the same as Arial itself.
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
            _button.FontFamily = new System.Windows.Media.FontFamily(fontFamily);

            // Underlined variants map to the same WPF style as their plain form, and no underline
            // is applied here. Plain or any other value leaves the WPF defaults.
            switch (FontStyle)
            {
                case PelredexFontStyle.BoldItalic:
                case PelredexFontStyle.BoldItalicUnderlined:
                    _button.FontStyle = FontStyles.Italic;
                    _button.FontWeight = FontWeights.Bold;
                    break;
                case PelredexFontStyle.Italic:
                case PelredexFontStyle.ItalicUnderlined:
                    _button.FontStyle = FontStyles.Italic;
                    break;
                case PelredexFontStyle.Bold:
                case PelredexFontStyle.BoldUnderlined:
                    _button.FontWeight = FontWeights.Bold;
                    break;
            }


            _button.FontSize = FontSize;

            _button.Content = Text;

            // Click is always hooked. Keyboard-focus reporting is hooked only in BasicMode.
            _button.Click += _button_Click;
            if (BasicMode)
            {
                _button.GotKeyboardFocus += _button_GotKeyboardFocus;
            }
        }

        public Pelredex.GraphicsModel.PelredexSize Measure(Pelredex.GraphicsModel.PelredexSize size)
        {
            // A dimension below 0.5 counts as unconstrained. For example, an offered size of 0 by
            // 30 measures the button against infinity by 30 and returns its desired size.
            double width = size.Width < 0.5 ? double.PositiveInfinity : size.Width;
            double height = size.Height < 0.5 ? double.PositiveInfinity : size.Height;
            _button.Measure(new Size(width, height));
            Size contentSize = _button.DesiredSize;
            return new Pelredex.GraphicsModel.PelredexSize(contentSize.Width, _button.DesiredSize.Height);
        }

        void _button_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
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


        void _button_Click(object sender, RoutedEventArgs e)
        {
            if (_dispatcher != null)
            {
                // With a dispatcher, the control event is raised before the capture notice. The
                // GlobalEvents path raises them in the opposite order.
                _dispatcher.OnControlEvent(this, new PelredexControlEventArgs(this));
                _dispatcher.OnControlGotMouseCapture(this, new PelredexControlEventArgs(this));
            }
            else
            {
                GlobalEvents.FireEvent("Control got capture", new PelredexControlEventArgs(this));
                GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs(this));
            }
        }

        /// <summary>
        /// Create and return a WPF control drawing this object.
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement DrawControl()
        {
            // The same _button instance is returned every time. A WPF element can have only one
            // parent, so it must be detached from an earlier canvas before being added to another.
            _button.Width = _model.MeasuredSize.Width;
            _button.Height = _model.MeasuredSize.Height;
            Canvas.SetLeft(_button, _model.Position.X);
            Canvas.SetTop(_button, _model.Position.Y);
            return _button;
        }

        public override void SetFocus()
        {
            _button.HasPelredexFocus = true;
            base.SetFocus();
        }

        public override void RemoveFocus()
        {
            // This runs only when WPF focus is on the button. It walks up to the first focusable
            // ancestor (or null) and makes that the focused element of the button's focus scope,
            // so keyboard focus leaves together with the Pelredex focus flag.
            if (_button.IsFocused)
            {
                FrameworkElement parent = (FrameworkElement)_button.Parent;
                while (parent != null && parent != null && parent.Focusable == false)
                {
                    parent = (FrameworkElement)parent.Parent;
                }

                DependencyObject scope = FocusManager.GetFocusScope(_button);
                FocusManager.SetFocusedElement(scope, parent);
            }
            _button.HasPelredexFocus = false;
            base.RemoveFocus();
        }

        public override void Enter()
        {
            // Enter acts like a click but reports only the control event, not the capture.
            if (_dispatcher != null)
            {
                _dispatcher.OnControlEvent(this, new PelredexControlEventArgs(this));
            }
            else
            {
                GlobalEvents.FireEvent("Control Event", new PelredexControlEventArgs(this));
            }
        }

        /// <summary>
        ///  If this object is registered, return the framework element associated with it.
        ///  If not, return null.
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement GetObject()
        {
            // Null until Initialize has created the button.
            return _button;
        }
        #endregion
    }

}
