/*
 * Main sandbox list view: it asks the Monitor engine to start, reload, stop or delete sandboxes,
 * mirrors each one's state in a SandboxRecord, and shows a rolling server log. Engine callbacks
 * only enqueue strings; a DispatcherTimer drains them on the UI thread and on each tick also
 * refreshes every record's state and the buttons. PrefPage, MainWindow and ServerEngine are
 * assigned from outside, and ServerEngine must be set before StartUpdating. Clicking a record
 * swaps this page for PrefPage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Pelredex;

namespace SolsaVik.Controls
{
    using SolsaVik;
    using SolsaVik.Model;

    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Names added through this page; blocks adding a name twice and is kept in step with
        /// sandboxList by the add and delete handlers.
        /// </summary>
        private Dictionary<string, SandboxDescr> _sandboxeDescrs = new Dictionary<string, SandboxDescr>();
        /// <summary>
        /// Ticks on the dispatcher thread, so the tick handler can touch controls directly.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Input);
        private ConcurrentQueue<string> _logs = new ConcurrentQueue<string>();

        public PrefPage PrefPage { get; set; }

        public MainWindow MainWindow { get; set; }

        internal Monitor ServerEngine { get; set; }
        
        public MainPage()
        {
            InitializeComponent();            
            
            this._timer.Tick += _timer_Tick;
            // 1,000,000 ticks of 100 ns each, i.e. 100 ms between ticks.
            this._timer.Interval = TimeSpan.FromTicks(1000 * 1000);

            // The first tick therefore adds "Start" to the log list.
            this._logs.Enqueue("Start");
            
        }

        /// <summary>
        /// Both callbacks only enqueue, leaving UI work to the timer.
        /// </summary>
        public void StartUpdating()
        {
            this._timer.Start();
            this.ServerEngine.ServerMessageRecieved += new ServerMessageCallback(ServerEngine_ServerMessageRecieved);
            this.ServerEngine.UnhandledExceptionCaught += new UnhandledExceptionCallback(ServerEngine_UnhandledExceptionCaught);
        }

        void ServerEngine_UnhandledExceptionCaught(string sandboxName, Exception exception)
        {
            // The time stamp is taken on arrival, not when the tick shows the line.
            this._logs.Enqueue("[" + DateTime.Now.ToLongTimeString() + "] Exception: " + exception.ToString() );
        }

        void ServerEngine_ServerMessageRecieved(string message)
        {
            this._logs.Enqueue("[" + DateTime.Now.ToLongTimeString() + "] " + message);
        }

        /// <summary>
        /// Polls the engine: a sandbox that GetSandbox finds and reports Running shows Running, one
        /// found but not running shows Reloading, and a missing one shows Stopped. Then the buttons
        /// are re-evaluated and every queued log line is moved into the list.
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            foreach (var item in this.sandboxList.Items)
            {
                var record = item as SandboxRecord;
                var sandbox = this.ServerEngine.GetSandbox(record.SandboxName);
                if (sandbox != null)
                {
                    if (sandbox.Running)
                        record.SandboxState = SandboxState.Running;
                    else
                        record.SandboxState = SandboxState.Reloading;
                }
                else
                    record.SandboxState = SandboxState.Stopped;
            }

            this.UpdateMenuBar();
            
            string msg;
            while(this._logs.TryDequeue(out msg))
            {
                // At 100 lines the oldest is dropped before the new one is added, so the list
                // stays at 100.
                if (this.logList.Items.Count == 100)
                    this.logList.Items.RemoveAt(0);
                this.logList.Items.Add(msg);
                this.logList.ScrollToBottom();
            }
        }

        private void Sandbox_Click(object sender, RoutedEventArgs e)
        {

            // The sender is the SandboxRecord itself, which subscribed this handler when it was
            // added.
            this.PrefPage.ShowSandbox((sender as SandboxRecord).SandboxName);
            PrefPage.Visibility = Visibility.Visible;
            this.Visibility = Visibility.Hidden;
            
        }

        private void SandboxRecord_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.PrefPage.ShowSandbox((sender as SandboxRecord).SandboxName);
            PrefPage.Visibility = Visibility.Visible;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Show returns at once, so the main window is disabled here to act as a modal dialog and
        /// re-enabled by whichever of Added or Canceled the dialog raises. Example: main window at
        /// Left 100, Width 800, dialog Width 300 gives Left 100 + (800 - 300) / 2 = 350.
        /// </summary>
        private void AddNewSandbox_Click(object sender, RoutedEventArgs e)
        {
            var window = new AddSandboxWindow();
            MainWindow.CurrentModalWindow = window;
            MainWindow.IsEnabled = false;
            window.Added += window_Added;
            window.Canceled += window_Canceled;
            window.Left = MainWindow.Left + (MainWindow.Width - window.Width) / 2;
            window.Top = MainWindow.Top + 50;
            window.Show();
        }

        void window_Canceled(object arg1, EventArgs arg2)
        {
            
            this.MainWindow.IsEnabled = true;
            this.MainWindow.CurrentModalWindow = null;
        }

        /// <summary>
        /// A name already listed is ignored, and a record is added only when the engine reports it
        /// started the sandbox; it begins as Stopped and the next tick sets its real state.
        /// </summary>
        void window_Added(object arg1, SandboxDescr arg2)
        {
            this.MainWindow.IsEnabled = true;
            this.MainWindow.CurrentModalWindow = null;

            if (!this._sandboxeDescrs.ContainsKey(arg2.Name))
            {
                if (ServerEngine.StartNewSandbox(arg2.Name))
                {
                    var item = new SandboxRecord { SandboxName = arg2.Name, SandboxState = SandboxState.Stopped };
                    this.sandboxList.Items.Add(item);
                    this._sandboxeDescrs[arg2.Name] = new SandboxDescr { Name = arg2.Name };
                    item.Click += new Action<object, RoutedEventArgs>(Sandbox_Click);
                    item.MouseDoubleClick += new MouseButtonEventHandler(SandboxRecord_MouseDoubleClick);
                }
            }
        }

        /// <summary>
        /// Same add path as window_Added for names that do not come from the dialog.
        /// </summary>
        public void AddSandbox(string name)
        {
            this.MainWindow.IsEnabled = true;
            this.MainWindow.CurrentModalWindow = null;
            // The engine lower-cases the name it keys the sandbox by; its other calls take it as given.
            name = name.ToLower();

            if (!_sandboxeDescrs.ContainsKey(name))
            {
                if (ServerEngine.StartNewSandbox(name))
                {
                    var item = new SandboxRecord { SandboxName = name, SandboxState = SandboxState.Stopped };
                    sandboxList.Items.Add(item);
                    _sandboxeDescrs[name] = new SandboxDescr { Name = name };
                    item.Click += new Action<object, RoutedEventArgs>(Sandbox_Click);
                    item.MouseDoubleClick += new MouseButtonEventHandler(SandboxRecord_MouseDoubleClick);
                }
            }
        }

        private void sandboxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMenuBar();
        }

        /// <summary>
        /// Reload is enabled only for Running; Start replaces Stop only for Stopped; Delete is
        /// enabled for any selected record. With nothing selected every button is disabled and Stop
        /// is the one shown.
        /// </summary>
        private void UpdateMenuBar()
        {
            if (this.sandboxList.SelectedItem != null)
            {
                var record = this.sandboxList.SelectedItem as SandboxRecord;
                switch (record.SandboxState)
                {
                    case SandboxState.Reloading:
                        this.ReloadButton.IsEnabled = false;
                        this.DeleteButton.IsEnabled = true;
                        this.StartButton.Visibility = Visibility.Collapsed;
                        this.StopButton.Visibility = Visibility.Visible;
                        this.StopButton.IsEnabled = true;
                        break;

                    case SandboxState.Stopped:
                        this.ReloadButton.IsEnabled = false;
                        this.DeleteButton.IsEnabled = true;
                        this.StartButton.Visibility = Visibility.Visible;
                        this.StopButton.Visibility = Visibility.Collapsed;
                        break;

                    case SandboxState.Running:
                        this.ReloadButton.IsEnabled = true;
                        this.DeleteButton.IsEnabled = true;
                        this.StartButton.Visibility = Visibility.Collapsed;
                        this.StopButton.Visibility = Visibility.Visible;
                        this.StopButton.IsEnabled = true;
                        break;
                }

            }
            else
            {
                this.ReloadButton.IsEnabled = false;
                this.DeleteButton.IsEnabled = false;
                this.StartButton.Visibility = Visibility.Collapsed;
                this.StopButton.Visibility = Visibility.Visible;
                this.StopButton.IsEnabled = false;
            }
        }

        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            var record = this.sandboxList.SelectedItem as SandboxRecord;
            this.ServerEngine.ReloadSandbox(record.SandboxName);
        }

        /// <summary>
        /// Keeps the record and its name, so Start can bring the sandbox back under the same name;
        /// the next tick shows Stopped if GetSandbox no longer finds it.
        /// </summary>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            var record = this.sandboxList.SelectedItem as SandboxRecord;
            this.ServerEngine.RemoveSandbox(record.SandboxName);
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            var record = this.sandboxList.SelectedItem as SandboxRecord;
            this.ServerEngine.StartNewSandbox(record.SandboxName);
        }

        /// <summary>
        /// Unlike Stop, also forgets the name and removes the record, so the name can be added
        /// again. The engine call is skipped when the engine no longer holds the sandbox, e.g.
        /// after Stop.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var record = this.sandboxList.SelectedItem as SandboxRecord;

            if (this.ServerEngine.ContainsSandbox(record.SandboxName))
                this.ServerEngine.RemoveSandbox(record.SandboxName);

            this._sandboxeDescrs.Remove(record.SandboxName);
            this.sandboxList.Items.RemoveAt(this.sandboxList.SelectedIndex);
        }
    }
}
