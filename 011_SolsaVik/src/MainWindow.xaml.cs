using System;
using System.Net;
using System.Windows;
using Pelredex;
using SolsaVik.Properties;

namespace SolsaVik
{
    public partial class MainWindow : Window
    {
        private Monitor _serverEngine = new Monitor();

        /// <summary>
        /// Set by MainPage while its Add sandbox dialog is open.
        /// </summary>
        public Window CurrentModalWindow { get; set; }

        public MainWindow()
        {
            this.InitializeComponent();

            this.mainPage.MainWindow = this;
            this.mainPage.PrefPage = this.prefPage;
            this.prefPage.MainPage = this.mainPage;
            this.mainPage.ServerEngine = this._serverEngine;
            this.prefPage.ServerEngine = this._serverEngine;
            // Subscribed before the engine starts, so its "Start" line is not missed.
            this.mainPage.StartUpdating();

            Settings settings = Settings.Default;
            this._serverEngine.SslCertificate = settings.SslCertificate;

            // Monitor.Main blocks its thread until the engine terminates, then ends the process,
            // so it runs on a thread of its own. The main directory is the current one, where the
            // engine also keeps its config file.
            new System.Threading.Thread(() => this._serverEngine.Main(
                new IPEndPoint(IPAddress.Any, settings.ClientPort),
                new IPEndPoint(IPAddress.Any, settings.ServicePort),
                Environment.CurrentDirectory, settings.FileLog)).Start();

            // The sandboxes named in the settings are queued now and created once Main runs.
            foreach (string name in settings.SBNames)
                this.mainPage.AddSandbox(name);
        }

        /// <summary>
        /// The engine unloads its sandboxes and ends the process.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this._serverEngine.Terminate();
        }
    }
}
