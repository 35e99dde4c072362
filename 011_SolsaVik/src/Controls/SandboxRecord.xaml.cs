using System;
using System.Windows;
using System.Windows.Controls;
using SolsaVik.Model;

namespace SolsaVik.Controls
{
    /// <summary>
    /// One line of the sandbox list: the name, the state MainPage's tick sets, and a Log button.
    /// </summary>
    public partial class SandboxRecord : UserControl
    {
        private string _sandboxName;
        private SandboxState _sandboxState;

        /// <summary>
        /// Raised by the Log button with the record as sender.
        /// </summary>
        public event Action<object, RoutedEventArgs> Click;

        public SandboxRecord()
        {
            this.InitializeComponent();
        }

        public string SandboxName
        {
            get { return this._sandboxName; }
            set
            {
                this._sandboxName = value;
                this.NameText.Text = value;
            }
        }

        public SandboxState SandboxState
        {
            get { return this._sandboxState; }
            set
            {
                this._sandboxState = value;
                this.StateText.Text = value.ToString();
            }
        }

        private void LogButton_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }
    }
}
