/*
 * Per-sandbox log page: engine messages tagged with a sandbox name are queued by the callback and
 * moved by a 100 ms DispatcherTimer into a per-name LinkedList capped at MaxLogSize lines. The
 * list of the sandbox chosen through ShowSandbox is bound directly as the ItemsSource of
 * logListBox. Because a LinkedList raises no change notifications, the tick refreshes the view
 * itself when the shown sandbox gets a line. Assigning ServerEngine moves the message subscription
 * to the new engine.
 */
using Pelredex;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SolsaVik.Controls
{
    /// <summary>
    /// Carries a message and its sandbox name from the engine callback to the timer tick.
    /// </summary>
    internal struct LogEntry
    {
        public string sandboxName;
        public string message;
        
        public LogEntry(string s, string m)
        {
            this.sandboxName = s;
            this.message = m;
        }
    }

    public class TabSelectionChangedEventArgs : EventArgs {
        public TabSelectionChangedEventArgs() { }
        public TabSelectionChangedEventArgs(int newSelection) { NewSelection = newSelection; }

        public int NewSelection { get; set; }
    }

    public partial class PrefPage : UserControl
    {
        public MainPage MainPage { get; set; }

        private const int MaxLogSize = 50;

        /// <summary>
        /// Log lines per sandbox name; any of these lists may be the live ItemsSource of
        /// logListBox.
        /// </summary>
        private Dictionary<string, LinkedList<string>> _logsDictionary = new Dictionary<string, LinkedList<string>>();
        private ConcurrentQueue<LogEntry> _logsQueue = new ConcurrentQueue<LogEntry>();
        private string _currentSandboxName;
        private DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Input);
        private Monitor _serverEngine;

        public PrefPage()
        {
            this.InitializeComponent();
            this._timer.Interval = TimeSpan.FromMilliseconds(100);
            this._timer.Tick += _timer_Tick;
            this._timer.Start();
        }

        /// <summary>
        /// Time stamps are taken here, when a line is drained, not when it arrived. Example: with
        /// 50 lines stored, a 51st makes Count 51 &gt; 50, so the oldest is dropped.
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            LogEntry logEntry;
            while (this._logsQueue.TryDequeue(out logEntry))
            {
                LinkedList<string> logDictionaryEntry;
                if (this._logsDictionary.TryGetValue(logEntry.sandboxName, out logDictionaryEntry))
                {
                    logDictionaryEntry.AddLast("[" + DateTime.Now.ToLongTimeString() + "] " + logEntry.message);
                    if (logDictionaryEntry.Count > MaxLogSize)
                        logDictionaryEntry.RemoveFirst();

                    if (_currentSandboxName != null && _currentSandboxName.Equals(logEntry.sandboxName))
                    {
                        logListBox.Items.Refresh();
                        logListBox.ScrollToBottom();
                    }
                }
                else
                {
                    logDictionaryEntry = new LinkedList<string>();
                    logDictionaryEntry.AddLast("[" + DateTime.Now.ToLongTimeString() + "] " + logEntry.message);
                    this._logsDictionary[logEntry.sandboxName] = logDictionaryEntry;
                }
            }
        }

        internal Monitor ServerEngine
        {
            // Removing a freshly built delegate works because delegates compare equal by target
            // and method.
            set
            {
                if (this._serverEngine != null)
                    this._serverEngine.MessageRecieved -= new MessageCallback(_serverEngine_MessageRecieved);
                this._serverEngine = value;
                this._serverEngine.MessageRecieved += new MessageCallback(_serverEngine_MessageRecieved);
            }
        }

        private void _serverEngine_MessageRecieved(string sandboxName, string message)
        {
            this._logsQueue.Enqueue(new LogEntry(sandboxName, message));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.MainPage.Visibility = Visibility.Visible;
            this.Visibility = Visibility.Hidden;
        }

        private void PrefTab_SelectionChanged(object sender, TabSelectionChangedEventArgs args)
        {
            // Tab 0 shows the log, tabs 1 and 2 show the dummy panel, and any other index leaves
            // both as they are.
            switch (args.NewSelection)
            {
                case 0:
                    dummy.Visibility = Visibility.Hidden;
                    logListBox.Visibility = Visibility.Visible;
                    break;

                case 1:
                case 2:
                    this.dummy.Visibility = Visibility.Visible;
                    this.logListBox.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Rebinds only when the name changes. An empty list is created for an unseen name so that
        /// the tick appends to the bound list.
        /// </summary>
        internal void ShowSandbox(string sbName)
        {
            if (this._currentSandboxName == null || !this._currentSandboxName.Equals(sbName))
            {
                this._currentSandboxName = sbName;
                this.Caption.Text = _currentSandboxName;

                if (!this._logsDictionary.ContainsKey(this._currentSandboxName))
                    this._logsDictionary[this._currentSandboxName] = new LinkedList<string>();

                this.logListBox.ItemsSource = this._logsDictionary[this._currentSandboxName];
            }
        }
    }
}
