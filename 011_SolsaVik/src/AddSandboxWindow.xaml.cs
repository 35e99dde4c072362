/*
 * Collects a sandbox name in a separate window and reports the outcome through events: Added
 * carries the lower-cased name, and Canceled fires on any other close. The cancel flag, cleared
 * only by the Add button, lets OnClosing tell the two paths apart.
 */
using System;
using System.Windows;
using SolsaVik.Model;

namespace SolsaVik 
{
    public class SandboxEventArgs : EventArgs
    {
        public SandboxEventArgs() { }
        public SandboxEventArgs(SandboxDescr sandbox) 
        {
            Sandbox = sandbox;
        }

        public SandboxDescr Sandbox { get; set; }
    }

    public partial class AddSandboxWindow : Window
    {
        public event Action<object, SandboxDescr> Added;
        public event Action<object, EventArgs> Canceled;

        private bool cancel = true;
        
        public AddSandboxWindow()
        {
            this.InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (Added != null) Added(this, new SandboxDescr { Name = SandboxName.Text.ToLower() });
            // Must be cleared before Close, because Close runs OnClosing at once.
            cancel = false;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (cancel)
                if (Canceled != null)
                    Canceled(this, EventArgs.Empty);
        }
    }
}
