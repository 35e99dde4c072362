/*
 * Asks a yes/no question and reports the choice through the OnYes or OnNo event when the window
 * closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ObdeNix {
    /// <summary>
    /// Interaction logic for YesNoWindow.xaml
    /// </summary>
    public partial class YesNoWindow : Window {
        /// <summary>
        /// Stays false unless Yes is clicked, so closing the window any other way raises OnNo.
        /// </summary>
        bool answer = false;
        public YesNoWindow() {
            InitializeComponent();
        }

        private void Button_Click_Yes(object sender, RoutedEventArgs e) {
            // The flag has to be set before Close, because OnClosing reads it to pick the event.
            answer = true;
            this.Close();
        }

        private void Button_Click_No(object sender, RoutedEventArgs e) {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            if (answer) {
                OnYes?.Invoke();
            } else {
                OnNo?.Invoke();
            }
        }

        public event Action OnYes;
        public event Action OnNo;
    }
}
