using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Pelredex.GraphicsModel;
using ObdeNix.Client;
using ObdeNix.Controls;
using ObdeNix.Data;
using ObdeNix.PelredexFunctions;

namespace ObdeNix {
    /// <summary>
    /// One emulated phone on the main canvas: a frame with the connection state, the name and the
    /// channel (application) list above the screen. It owns the ClientDispatcher that talks to the
    /// server and shows on the screen whatever the dispatcher draws from the parser's commands.
    /// </summary>
    public partial class ClientWindow : Draggable {
        private MainWindow _mainWindow;
        private ClientDescr _clientDescr;
        private ClientDispatcher _clientDispatcher;
        private bool _isActive = false;
        private bool _hasKeyboard = false;
        private List<PelredexChannel> _channels = new List<PelredexChannel>();
        /// <summary>
        /// The app id logged in to. "-connect 0" names none: the server refuses it and sends its
        /// directory, from which a channel is then picked.
        /// </summary>
        private int _lastChannel;
        private bool _showingChannels = false;

        public ClientWindow(MainWindow mainWindow, ClientDescr clientDescr) {
            InitializeComponent();
            _mainWindow = mainWindow;
            _clientDescr = clientDescr;
            _lastChannel = clientDescr.LastChannel;
            nameTextBlock.Text = clientDescr.ClientName;
            ScreenWidth = clientDescr.ScreenSize.Width;
            ScreenHeight = clientDescr.ScreenSize.Height;
            Canvas.SetLeft(this, clientDescr.Position.X);
            Canvas.SetTop(this, clientDescr.Position.Y);

            _clientDispatcher = new ClientDispatcher(this, clientDescr.ClientId, clientDescr.UIMode);
            _clientDispatcher.ColorScheme = clientDescr.ColorScheme;
            ClientState = ClientState.Disconnected;
        }

        /// <summary>
        /// Raised by Close; the dispatcher logs off on it and MainWindow picks another active window.
        /// </summary>
        public event EventHandler Closed;

        public DrabeRen SelectedServer { get; set; }

        public uint DirectoryVersion {
            set { _clientDispatcher.DirectoryVersion = value; }
        }

        public List<PelredexChannel> Channels {
            set {
                _channels = value;
                ShowChannels();
            }
        }

        public int LastChannel {
            set {
                _lastChannel = value;
                ShowChannels();
            }
        }

        public string ClientName {
            get { return _clientDescr.ClientName; }
        }

        public PelredexUIMode UIMode {
            get { return _clientDispatcher.UIMode; }
        }

        public bool IsConnected {
            get { return _clientDispatcher.IsConnected; }
        }

        /// <summary>
        /// The active window gets the keypad and the location window of MainWindow, and only it
        /// sends control events.
        /// </summary>
        public bool IsActive {
            get { return _isActive; }
            set {
                _isActive = value;
                frameBorder.BorderBrush = value ? Brushes.Orange : Brushes.Gray;
                if (value) {
                    _mainWindow.LocationTracker = _clientDispatcher.LocationTracker;
                    _mainWindow.UpdateKeyboard();
                }
            }
        }

        public bool HasKeyboard {
            get { return _hasKeyboard; }
            set {
                _hasKeyboard = value;
                if (_isActive) {
                    _mainWindow.UpdateKeyboard();
                }
            }
        }

        /// <summary>
        /// Red while disconnected, yellow while a reply is awaited, green while running.
        /// </summary>
        public ClientState ClientState {
            set {
                switch (value) {
                    case ClientState.Running:
                        stateButton.State = NetworkState.Green;
                        break;
                    case ClientState.Waiting:
                        stateButton.State = NetworkState.Yellow;
                        break;
                    default:
                        stateButton.State = NetworkState.Red;
                        break;
                }
            }
        }

        /// <summary>
        /// The size asked of the screen; Rotate swaps the two.
        /// </summary>
        public double ScreenWidth {
            get { return screenBorder.Width; }
            set { screenBorder.Width = value; }
        }

        public double ScreenHeight {
            get { return screenBorder.Height; }
            set { screenBorder.Height = value; }
        }

        /// <summary>
        /// The size the screen was laid out with, sent to the server at login and on resize.
        /// </summary>
        public double ActualScreenWidth {
            get { return screenBorder.ActualWidth; }
        }

        public double ActualScreenHeight {
            get { return screenBorder.ActualHeight; }
        }

        /// <summary>
        /// Connects to the chosen channel of the selected server. When already connected to that
        /// server the dispatcher only switches the channel.
        /// </summary>
        public void Login() {
            _clientDispatcher.ConnectToApp(new AppDescriptor(SelectedServer.IP, (uint)_lastChannel, SelectedServer.Port, SelectedServer.CertificateId));
        }

        public void Logoff() {
            _clientDispatcher.LogOff();
        }

        public void Rotate() {
            _clientDispatcher.Rotate();
        }

        public void KeyPress(int keyNumber) {
            _clientDispatcher.KeyPress(keyNumber);
        }

        public void MoveByDirectionKey(Key directionKey) {
            _clientDispatcher.MoveByDirectionKey(directionKey);
        }

        /// <summary>
        /// The directory of the login reply goes to MainWindow, which hands it to every window.
        /// </summary>
        public void UpdateChannels(List<PelredexChannel> channels, uint directoryVersion) {
            _mainWindow.UpdateChannels(channels, directoryVersion);
        }

        public void UpdateWithNewElement(FrameworkElement element) {
            screenBorder.Child = element;
        }

        /// <summary>
        /// The barcode window reports through "Function Return", which has one listener at a time,
        /// so this client takes it before the window opens.
        /// </summary>
        public void ShowBarcodeReader(PelredexFunctionBarcode function) {
            GlobalEvents.AddListener("Function Return", (obj, args) => _clientDispatcher.OnFunctionReturn(obj, (FunctionResultEventArgs)args));
            _mainWindow.ProceedBarcodeFunction(function);
        }

        /// <summary>
        /// Shows a push message of an application; Yes switches to that application.
        /// </summary>
        public void Push(int appId, string message) {
            var window = new YesNoWindow();
            window.Title = ClientName;
            window.Content = message;
            window.OnYes += () => {
                LastChannel = appId;
                Login();
            };
            window.OnNo += () => { };
            window.Show();
        }

        public ClientDescr GetClientDescr() {
            _clientDescr.LastChannel = _lastChannel;
            _clientDescr.ScreenSize = new PelredexSize(ScreenWidth, ScreenHeight);
            _clientDescr.Position = new PelredexPoint(Canvas.GetLeft(this), Canvas.GetTop(this));
            return _clientDescr;
        }

        /// <summary>
        /// Does not take the window off the canvas: MainWindow closes windows while it walks the
        /// canvas and removes them afterwards.
        /// </summary>
        public void Close() {
            if (Closed != null) {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A press on the screen works the application's controls and never drags the window.
        /// </summary>
        public override bool IsHitAvailable(Point point) {
            Point screenPoint = TranslatePoint(point, screenBorder);
            if (screenPoint.X >= 0 && screenPoint.Y >= 0 && screenPoint.X < screenBorder.ActualWidth && screenPoint.Y < screenBorder.ActualHeight) {
                return false;
            }
            return base.IsHitAvailable(point);
        }

        private void ShowChannels() {
            _showingChannels = true;
            channelBox.ItemsSource = _channels;
            channelBox.SelectedIndex = _channels.FindIndex(c => c.ServiceId == _lastChannel);
            _showingChannels = false;
        }

        private void channelBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (_showingChannels || channelBox.SelectedIndex == -1) {
                return;
            }
            _lastChannel = ((PelredexChannel)channelBox.SelectedItem).ServiceId;
            if (IsConnected) {
                Login();
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e) {
            ((CanvasDrag)Parent).RemoveItem(this);
            Close();
        }
    }
}
