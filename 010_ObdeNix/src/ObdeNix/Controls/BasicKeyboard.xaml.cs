/*
 * Code-behind for a draggable on-screen keypad made of round buttons. Clicks are forwarded
 * unchanged through OnButtonClick. Mouse presses and releases on four of the buttons are turned
 * into arrow keys by their Tag values and passed to OnButtonKeyDown and OnButtonKeyUp.
 * IsHitAvailable refuses a drag that starts inside any button's circle, so pressing a key does not
 * move the keyboard.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObdeNix.Controls
{
    /// <summary>
    /// Логика взаимодействия для BasicKeyboard.xaml
    /// </summary>
    public partial class BasicKeyboard : Draggable
    {
        /// <summary>
        /// These are the buttons checked by IsHitAvailable; they are filled in after
        /// InitializeComponent creates the named elements.
        /// </summary>
        private List<RoundedButton> _buttons = new List<RoundedButton>();
        public BasicKeyboard()
        {
            InitializeComponent();

            _buttons.Add(button0);
            _buttons.Add(button1);
            _buttons.Add(button2);
            _buttons.Add(button3);
            _buttons.Add(button4);
            _buttons.Add(button5);
            _buttons.Add(button6);
            _buttons.Add(button7);
            _buttons.Add(button8);
            _buttons.Add(button9);
            _buttons.Add(buttonEnter);
            _buttons.Add(buttonStar);
            _buttons.Add(buttonSharp);
            _buttons.Add(buttonUp);
            _buttons.Add(buttonRight);
            _buttons.Add(buttonDown);
            _buttons.Add(buttonLeft);
        }

        public delegate void ButtonClick(object sender, RoutedEventArgs e);

        /// <summary>
        /// An optional callback; when it is unset, clicks are ignored.
        /// </summary>
        public ButtonClick OnButtonClick { get; set; }

        private void RoundedButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnButtonClick != null)
                OnButtonClick(sender, e);
        }

        public delegate void ButtonKey(Key key);

        public ButtonKey OnButtonKeyUp { get; set; }

        private void RoundedButton_KeyUp(object sender, MouseButtonEventArgs e)
        {
            if (OnButtonKeyUp != null)
            {
                Key downKey = Key.None;
                // Tags "58", "56", "52" and "54" map to Up, Right, Down and Left. Any other tag,
                // including a missing one, gives Key.None, which is still passed on.
                switch ((string)(sender as FrameworkElement).Tag)
                {
                    case "58":
                        downKey = Key.Up;
                        break;
                    case "56":
                        downKey = Key.Right;
                        break;
                    case "52":
                        downKey = Key.Down;
                        break;
                    case "54":
                        downKey = Key.Left;
                        break;
                }
                OnButtonKeyUp(downKey);
            }
        }

        public ButtonKey OnButtonKeyDown { get; set; }

        private void RoundedButton_KeyDown(object sender, MouseButtonEventArgs e)
        {
            if (OnButtonKeyDown != null)
            {
                Key downKey = Key.None;
                // Uses the same Tag mapping as RoundedButton_KeyUp, but reports the key on press
                // instead of release.
                switch ((string)(sender as FrameworkElement).Tag)
                {
                    case "58":
                        downKey = Key.Up;
                        break;
                    case "56":
                        downKey = Key.Right;
                        break;
                    case "52":
                        downKey = Key.Down;
                        break;
                    case "54":
                        downKey = Key.Left;
                        break;
                }
                OnButtonKeyDown(downKey);
            }
        }

        public override bool IsHitAvailable(Point point)
        {
            bool isHitRounded = false;
            foreach (RoundedButton button in _buttons)
            {
                // The point is moved into the button's own coordinates, where the circle's center
                // is at half its width and half its height.
                Point buttonPoint = TranslatePoint(point, button);

                Point buttonCenter = new Point(button.Width / 2, button.Height / 2);
                // The radius is half the width, so the hit zone is a circle even if Height
                // differs. Example: a 40 by 40 button has center (20, 20) and squared radius 400;
                // a point at (25, 30) gives 25 + 100 = 125 < 400, which is a hit.
                double minLength = buttonCenter.X * buttonCenter.X;

                if ((buttonPoint.X - buttonCenter.X) * (buttonPoint.X - buttonCenter.X) +
                    (buttonPoint.Y - buttonCenter.Y) * (buttonPoint.Y - buttonCenter.Y) <
                    minLength)
                {
                    isHitRounded = true;
                    break;
                }
            }

            // A press on a button is not a drag; anywhere else, the base Draggable rule decides.
            if (isHitRounded)
                return false;

            return base.IsHitAvailable(point);
        }
    }
}
