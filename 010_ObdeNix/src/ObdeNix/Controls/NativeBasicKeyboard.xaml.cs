/*
 * Draggable keypad of ten digit buttons and an Enter button whose click handler passes each click
 * on to one OnButtonClick callback, if one is set. Its hit test reports points over any round key
 * as not hit-available and defers every other point to the base Draggable test.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ObdeNix.Controls
{
    /// <summary>
    /// NativeBasicKeyboard.xaml 的交互逻辑
    /// </summary>
    public partial class NativeBasicKeyboard : Draggable
    {
        public NativeBasicKeyboard()
        {
            InitializeComponent();
            // The list is filled only after InitializeComponent has assigned the named buttons,
            // and IsHitAvailable tests exactly these eleven keys.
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
        }

        public delegate void ButtonClick(Object sender, RoutedEventArgs e);
        public ButtonClick OnButtonClick { get; set; }
        private List<RoundedButton> _buttons = new List<RoundedButton>();

        private void RoundedButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnButtonClick != null)
            {
                OnButtonClick(sender, e);
            }
        }

        public override Boolean IsHitAvailable(Point point)
        {
            bool in_button = false;
            foreach (RoundedButton button in _buttons)
            {
                Point pp = this.TranslatePoint(point, button);
                Point center = new Point(button.Width / 2, button.Height / 2);
                // Each key counts as a circle of radius Width/2 around its center; e.g. Width 60
                // gives radius squared 900, so a point 20 left of center (400) falls inside.
                double radii = center.X * center.X;
                if ((pp.X - center.X) * (pp.X - center.X) + (pp.Y - center.Y) * (pp.Y - center.Y) < radii) { in_button = true; break; }
            }
            if (in_button) { return false; }
            return base.IsHitAvailable(point);
        }
    }
}
