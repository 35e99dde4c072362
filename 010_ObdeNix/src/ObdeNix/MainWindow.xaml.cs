/*
 * Hosts several emulated client windows on a draggable canvas and routes keyboard, location,
 * barcode, push and server settings to them. The constructor wires shared listeners and timers,
 * then loads saved state. Window_Loaded, and later the named pipe, feed command-line style
 * arguments into ProcessArgs. The current server, channel list and directory version live here and
 * are copied onto every ClientWindow whenever they change. Keys go only to _activeClientWindow,
 * which is kept in step with canvas activation. Serialize and Deserialize must write and read the
 * same values in the same order, and each settings change saves again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Pelredex.GraphicsModel;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Diagnostics;
using ObdeNix.Client;
using ObdeNix.Data;
using System.Windows.Ink;
using ObdeNix.PelredexFunctions;
using System.ComponentModel;
using ObdeNix.Controls;
using ObdeNix.PelredexObjects.NativeBasic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Net;

namespace ObdeNix {
    public partial class MainWindow : Window {
        /// <summary>
        /// File name of the saved state inside the per-user application data folder; Serialize also
        /// uses it with ".temp" and ".bac" suffixes.
        /// </summary>
        private const string pelredexSaveName = "save2.pelredex";
        private const string pelredexFolderName = "PelredexEmulator";

        /// <summary>
        /// Port used for a "-server" argument that gives no port part.
        /// </summary>
        private const ushort DEFAULT_PORT = 4243;

        /// <summary>
        /// Full path built in the constructor from the roaming application data folder,
        /// pelredexFolderName and pelredexSaveName.
        /// </summary>
        private string pelredexSavePath;

        /// <summary>
        /// The only client that receives key presses, rotation and direction moves; at most one
        /// client has IsActive set to true.
        /// </summary>
        private ClientWindow _activeClientWindow;

        private LocationWindow _locationWindow;
        /// <summary>
        /// Fires repeatedly while a direction key is held, once the delay timer has run out.
        /// </summary>
        private DispatcherTimer _keyPressTimer = new DispatcherTimer(DispatcherPriority.Input);
        private DispatcherTimer _keyDelayTimer = new DispatcherTimer(DispatcherPriority.Input);
        private BarcodeWindow _barcodeWindow;
        /// <summary>
        /// TimeSpan ticks are 100 ns, so 300000 ticks is a 30 ms repeat interval.
        /// </summary>
        private const int _keyEventDelay = 300000;
        /// <summary>
        /// 3000000 ticks is 300 ms, the hold time before a direction key starts auto-repeating.
        /// </summary>
        private const int _KeyPressDelay = 3000000;
        /// <summary>
        /// Set by the "Begin edition" and "End edition" global events so typing in a text field is
        /// not also sent to a client.
        /// </summary>
        private bool _textFieldEdited = false;
        private PushServer _pushServer = null;
        /// <summary>
        /// Makes sure the pipe listener loop starts at most once, however many "-server" arguments
        /// arrive.
        /// </summary>
        private bool _pipeCommandAccepting = false;
        private DependencyProperty ccSelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ContentControl));

        public PelredexLocationTracker LocationTracker { get; set; }
        Dictionary<UInt16, PelredexNBObject> _currentDictionary = new Dictionary<UInt16, PelredexNBObject>();
        /// <summary>
        /// Screen sizes offered in the new-client dialog.
        /// </summary>
        List<PelredexSize> _sizeList = new List<PelredexSize>{
            new PelredexSize(320,480),
            new PelredexSize(320,240),
            new PelredexSize(360,640),
            new PelredexSize(128,160),
            new PelredexSize(480,800)
        };
        private Random _random = new Random();
        /// <summary>
        /// True while saved state is loaded, so that selection events raised during loading do not
        /// write a half-loaded state back to disk.
        /// </summary>
        private bool _deserializing = false;

        private List<DrabeRen> _serverList = new List<DrabeRen>();
        /// <summary>
        /// Server used when nothing is saved or passed on the command line.
        /// </summary>
        private DrabeRen _selectedServer = new DrabeRen() { ServerName = "Localhost", IP = 0x0100007f/*"127.0.0.1"*/, Port = 5454 };
        /// <summary>
        /// While a dialog is open the main window is disabled, and this field lets OnActivated
        /// bring that dialog to the front.
        /// </summary>
        private Window _currentModalWindow = null;
        private System.UInt32 _directoryVersion = 0;
        /// <summary>
        /// Always holds at least one channel: a default here, and Deserialize and UpdateChannels
        /// never store an empty list.
        /// </summary>
        private List<PelredexChannel> _channelList = new List<PelredexChannel> { new PelredexChannel(0, 1, "Default") };

        public MainWindow() {
            InitializeComponent();

            GlobalEvents.AddListener("Exit", this.OnExit);
            GlobalEvents.AddListener("Begin edition", this.BeginEdit);
            GlobalEvents.AddListener("End edition", this.EndEdit);
            GlobalEvents.AddListener("LogWrite", this.LogWrite);

            // The folder is created on first run so that File.Create in Serialize has a directory
            // to write into.
            string pelredexFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), pelredexFolderName);
            if (!Directory.Exists(pelredexFolderPath)) {
                Directory.CreateDirectory(pelredexFolderPath);
            }
            pelredexSavePath = Path.Combine(pelredexFolderPath, pelredexSaveName);

            canvasDrag.ActiveChanged += canvasDrag_ActiveChanged;
            this.Closing += MainWindow_Closing;

            _keyPressTimer.Tick += _keyPressTimer_Tick;
            _keyPressTimer.Interval = new TimeSpan(_keyEventDelay);

            _keyDelayTimer.Tick += _keyDelayTimer_Tick;
            _keyDelayTimer.Interval = new TimeSpan(_KeyPressDelay);

            nativeBasicKeyboard.OnButtonClick = VirtualKeyButtonClick;
            basicKeyboard.OnButtonClick = VirtualKeyButtonClick;
            basicKeyboard.OnButtonKeyDown = DirectionKeyDown;
            basicKeyboard.OnButtonKeyUp = DirectionKeyUp;
            // Loading creates the saved client windows, so it must run after the canvas and
            // keyboards exist, and before SetActiveWindow picks the first client.
            Deserialize();
            SetActiveWindow();
            System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();
        }

        private void LogWrite(object obj, EventArgs args) {
        }

        /// <summary>
        /// Arguments run after loading, so the canvas has a layout size when PlaceWindow reads
        /// ActualWidth and ActualHeight.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            var app = Application.Current as App;
            ProcessArgs(app.Args);
        }

        /// <summary>
        /// Walks the arguments with one enumerator, so each flag that takes a value consumes the
        /// next item as well. Login for "-connect" waits until every argument is handled, so a
        /// "-server" given later in the same list is already applied. The pipe listener also calls
        /// this with the words of each line it receives.
        /// </summary>
        public void ProcessArgs(string[] args) {
            // Option names are matched without regard to case, but their values are used as given.
            IEnumerator e = args.GetEnumerator();
            bool connect = false;
            while (e.MoveNext()) {
                string rawArg = e.Current as string;
                string arg = rawArg.ToLowerInvariant();
                // "-newclients N" closes and removes every existing client, then adds N fresh
                // ones; if N does not parse, the old clients are still removed and none are added.
                if (arg == "-newclients") {
                    if (e.MoveNext()) {
                        var newClient = new List<ClientWindow>();
                        // Removed in a second pass because the Children collection cannot change
                        // while it is being enumerated.
                        foreach (var c in this.canvasDrag.Children) {
                            var cw = c as ClientWindow;
                            if (cw != null) {
                                cw.Close();
                                newClient.Add(cw);
                            }
                        }
                        newClient.ForEach(w => this.canvasDrag.Children.Remove(w));
                        int count;
                        if (int.TryParse((string)e.Current, out count)) {
                            for (int i = 0; i < count; i++) {
                                // Each new client gets a name by index, a random id, and the
                                // shared server, directory version and channel list.
                                var clientWindow = new ClientWindow(this,
                                new ClientDescr {
                                    ClientName = "Untitled" + i.ToString(),
                                    ClientId = (uint)_random.Next(),
                                    ScreenSize = new PelredexSize(320, 480),
                                    ColorScheme = PelredexUIColorScheme.Dark,
                                    UIMode = PelredexUIMode.NativeBasic
                                });
                                clientWindow.SelectedServer = this._selectedServer;
                                clientWindow.DirectoryVersion = this._directoryVersion;
                                clientWindow.Channels = this._channelList;
                                clientWindow.Closed += clientWindow_Closed;
                                this.PlaceWindow(clientWindow);
                            }
                        }
                    }
                } else if (arg == "-connect" && e.MoveNext()) {
                    // "-connect" needs a value after it, or the option is skipped. It makes sure
                    // one client exists, sets every client's LastChannel, and brings the main
                    // window to the front.
                    connect = true;
                    if (!this.CheckClientWindow()) {
                        var clientWindow = new ClientWindow(this,
                            new ClientDescr {
                                ClientName = "Untitled",
                                ClientId = (uint)_random.Next(),
                                ScreenSize = new PelredexSize(320, 480),
                                ColorScheme = PelredexUIColorScheme.Dark,
                                UIMode = PelredexUIMode.NativeBasic
                            });
                        clientWindow.SelectedServer = this._selectedServer;
                        clientWindow.DirectoryVersion = this._directoryVersion;
                        clientWindow.Channels = this._channelList;
                        clientWindow.Closed += clientWindow_Closed;
                        this.PlaceWindow(clientWindow);
                    }
                    // A value that is not a number falls back to channel 1.
                    int lastchannel = 1;
                    string lastChannelString = e.Current as string;
                    if (!int.TryParse(lastChannelString, out lastchannel)) {
                        lastchannel = 1;
                    }
                    foreach (var c in this.canvasDrag.Children) {
                        var cw = c as ClientWindow;
                        if (cw != null) {
                            cw.LastChannel = lastchannel;
                        }
                    }

                    this.Activate();
                    if (this.WindowState == WindowState.Minimized) {
                        this.WindowState = WindowState.Normal;
                    }
                } else if (arg == "-server") {
                    if (e.MoveNext()) {
                        string argument = e.Current as string;
                        String serverIP = null;
                        String serverPort = null;
                        String serverCertificate = null;
                        int index = argument.IndexOf(':');
                        UInt32 serverIPValue = 0;
                        UInt16 serverPortValue = DEFAULT_PORT;
                        UInt32 serverCertificateValue = 1;
                        if (index != -1) {
                            int index2 = argument.IndexOf(':', index + 1);
                            serverIP = argument.Substring(0, index);
                            if (index2 != -1) {
                                serverPort = argument.Substring(index + 1, index2 - index - 1);
                                serverCertificate = argument.Substring(index2 + 1);
                            } else {
                                serverPort = argument.Substring(index + 1);
                            }
                        } else {
                            serverIP = argument;
                        }
                        // The server box is disabled and its selection cleared, so it shows the
                        // command-line value as plain text and the saved list cannot override it.
                        IPAddress ip;
                        if (IPAddress.TryParse(serverIP, out ip)) {
                            serverBox.DefaultContent = e.Current;
                            serverBox.IsEnabled = false;
                            serverBox.SelectedIndex = -1;
                            byte[] addrBytes = ip.GetAddressBytes();
                            foreach (byte number in addrBytes.Reverse()) {
                                serverIPValue = (serverIPValue << 8) | number;
                            }
                            if (serverPort != null) {
                                // TryParse sets its out value to 0 when it fails, so a port or
                                // certificate that does not parse is stored as 0, not as the
                                // default.
                                UInt16.TryParse(serverPort, out serverPortValue);
                            }
                            if (serverCertificate != null) {
                                UInt32.TryParse(serverCertificate, out serverCertificateValue);
                            }

                            // A new DrabeRen is pushed to every existing client, and its name is
                            // the raw argument text.
                            this._selectedServer = new DrabeRen {
                                IP = serverIPValue,
                                Port = serverPortValue,
                                CertificateId = serverCertificateValue,
                                ServerName = e.Current as string
                            };

                            foreach (var c in this.canvasDrag.Children) {
                                var cw = c as ClientWindow;
                                if (cw != null) {
                                    cw.SelectedServer = this._selectedServer;
                                }
                            }
                            // Command lines can arrive over the pipe only after a valid server
                            // argument has been seen once.
                            if (!_pipeCommandAccepting) {
                                _pipeCommandAccepting = true;
                                this.AcceptPipeCommand();
                            }
                        }
                    }
                } else if (arg == "-pushserver") {
                    // The push server is started once, and its pushes are routed by client id.
                    if (_pushServer == null) {
                        _pushServer = new PushServer();
                        _pushServer.PushReceived += _pushServer_PushReceived;
                        _pushServer.Start();
                    }
                }
            }
            // Runs the same action as the Connect button, so every client logs in, not only the
            // one just created.
            if (connect) {
                this.connectButton_Click(null, null);
            }
        }

        /// <summary>
        /// Serves one pipe client at a time. For each connection it writes this process id, reads
        /// one line, splits it on spaces and passes the words to ProcessArgs. It then disconnects
        /// and waits again. The method is started from the UI thread, so each await resumes there
        /// and ProcessArgs can touch the controls.
        /// </summary>
        private async void AcceptPipeCommand() {
            // A maximum of 1 server instance means a second listener on the same pipe name cannot
            // be created.
            using (NamedPipeServerStream pipeReaderStream = new NamedPipeServerStream("PelredexEmulatorPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous)) {
                while (true) {
                    await Task.Factory.FromAsync(pipeReaderStream.BeginWaitForConnection, pipeReaderStream.EndWaitForConnection, null);
                    try {
                        StreamWriter writer = new StreamWriter(pipeReaderStream);
                        // The process id is sent first so the caller learns which running instance
                        // answered before it sends its arguments.
                        await writer.WriteLineAsync(Process.GetCurrentProcess().Id.ToString());
                        await writer.FlushAsync();
                        StreamReader reader = new StreamReader(pipeReaderStream);
                        string line = await reader.ReadLineAsync();
                        // Splitting on single spaces gives empty items for repeated spaces, and
                        // ProcessArgs ignores those as unknown options.
                        string[] arguments = line.Trim().Split(' ');
                        ProcessArgs(arguments);
                    } catch (Exception ex) {
                        Console.WriteLine("Accept pipe exception: " + ex.ToString());
                    } finally {
                        // Disconnect always runs, even after an error, so the same stream can wait
                        // for the next connection.
                        pipeReaderStream.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Hands a push to every client whose descriptor id matches, so clients sharing an id each
        /// receive it.
        /// </summary>
        private void _pushServer_PushReceived(int clientId, int appId, string message) {
            foreach (var obj in this.canvasDrag.Children) {
                var win = obj as ClientWindow;
                if (win != null && win.GetClientDescr().ClientId == clientId) {
                    win.Push(appId, message);
                }
            }
        }

        /// <summary>
        /// True when the canvas holds at least one client window; other canvas children do not
        /// count.
        /// </summary>
        private bool CheckClientWindow() {
            foreach (var obj in this.canvasDrag.Children) {
                if (obj is ClientWindow) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only client windows can become active; activating any other canvas element leaves the
        /// current client active. The previous client is turned off first so only one shows as
        /// active.
        /// </summary>
        private void canvasDrag_ActiveChanged(object arg1, ActiveDraggableEventArgs arg2) {
            var tmp = arg2.ActiveElement as ClientWindow;
            if (tmp != null && tmp != _activeClientWindow) {
                if (_activeClientWindow != null) {
                    _activeClientWindow.IsActive = false;
                }
                _activeClientWindow = tmp;
                _activeClientWindow.IsActive = true;
            }
        }

        /// <summary>
        /// The direction key being repeated by _keyPressTimer.
        /// </summary>
        private Key _currentDirectionKey;
        /// <summary>
        /// Set on the first key-down and cleared on key-up, so the keyboard's own auto-repeat
        /// key-downs are ignored.
        /// </summary>
        private bool _keyDown = false;

        /// <summary>
        /// Starts the hold delay only; no move happens until the key is released or the delay runs
        /// out.
        /// </summary>
        private void DirectionKeyDown(Key directionKey) {
            _currentDirectionKey = directionKey;
            _keyDelayTimer.Start();
        }

        /// <summary>
        /// If the key is released within 300 ms the delay timer is still running, so exactly one
        /// move is sent; after a longer hold the repeat timer has already been sending moves, and
        /// both timers stop here.
        /// </summary>
        private void DirectionKeyUp(Key directionKey) {
            if (_keyDelayTimer.IsEnabled) {
                _activeClientWindow.MoveByDirectionKey(directionKey);
            }
            _keyDelayTimer.Stop();
            _keyPressTimer.Stop();
        }

        /// <summary>
        /// After the 300 ms hold, repeated moves take over at 30 ms intervals.
        /// </summary>
        private void _keyDelayTimer_Tick(object sender, EventArgs e) {
            _keyDelayTimer.Stop();
            _keyPressTimer.Start();
        }

        /// <summary>
        /// Called every 30 ms until DirectionKeyUp stops the timer.
        /// </summary>
        private void _keyPressTimer_Tick(object sender, EventArgs e) {
            _activeClientWindow.MoveByDirectionKey(_currentDirectionKey);
        }

        /// <summary>
        /// On-screen key handler. The button Tag holds the key number as text. Focus is moved from
        /// the button to its nearest focusable ancestor before the number is sent to the active
        /// client. A button without a parsable Tag makes byte.Parse throw.
        /// </summary>
        private void VirtualKeyButtonClick(object sender, RoutedEventArgs e) {
            var button = (Button)sender;
            string tag = (string)button.Tag;
            byte number = byte.Parse(tag);
            FrameworkElement parent = (FrameworkElement)button.Parent;
            // If no ancestor is focusable the loop ends with null and the focus scope's focused
            // element is cleared.
            while (parent != null && parent != null && !parent.Focusable) {
                parent = (FrameworkElement)parent.Parent;
            }
            DependencyObject scope = FocusManager.GetFocusScope(button);
            FocusManager.SetFocusedElement(scope, parent);
            _activeClientWindow.KeyPress(number);
        }

        /// <summary>
        /// Opens a single location editor, or brings the open one to the front. The fields are
        /// filled from LocationTracker.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e) {
            if (_locationWindow == null) {
                _locationWindow = new LocationWindow();
                _locationWindow.Show();
                _locationWindow.Closing += _locationWindow_Closing;
                _locationWindow.setButton.Click += setButton_Click;
                _locationWindow.discardButton.Click += discardButton_Click;

                _locationWindow.approximateSupportedCheckBox.Click += somethingChanged;
                _locationWindow.gpsSupportedCheckBox.Click += somethingChanged;
                _locationWindow.gpsCheckBox.Click += somethingChanged;
                _locationWindow.latitudeTextField.TextChanged += somethingChanged;
                _locationWindow.longitudeTextField.TextChanged += somethingChanged;
                _locationWindow.altitudeTextField.TextChanged += somethingChanged;
                _locationWindow.directionTextBox.TextChanged += somethingChanged;
                _locationWindow.horizontalAccuracyTextField.TextChanged += somethingChanged;
                _locationWindow.verticalAccuracyTextField.TextChanged += somethingChanged;

                // The change handlers are already attached, so filling the fields enables the
                // discard button; the line after the fill turns it off again.
                _locationWindow.approximateSupportedCheckBox.IsChecked = LocationTracker.ApproximateSupported;
                _locationWindow.latitudeTextField.Text = LocationTracker.Latitude.ToString();
                _locationWindow.longitudeTextField.Text = LocationTracker.Longitude.ToString();
                _locationWindow.altitudeTextField.Text = LocationTracker.Altitude.ToString();
                _locationWindow.directionTextBox.Text = LocationTracker.Direction.ToString();
                _locationWindow.horizontalAccuracyTextField.Text = LocationTracker.HorizontalAccuracy.ToString();
                _locationWindow.verticalAccuracyTextField.Text = LocationTracker.VerticalAccuracy.ToString();
                _locationWindow.gpsCheckBox.IsChecked = LocationTracker.GPS;
                _locationWindow.gpsSupportedCheckBox.IsChecked = LocationTracker.GPSSupported;

                _locationWindow.ResizeMode = ResizeMode.CanMinimize;
                // Must stay after the field fill, or the editor would open with discard enabled.
                _locationWindow.discardButton.IsEnabled = false;
            } else {
                _locationWindow.Activate();
            }
        }

        /// <summary>
        /// Any edit to a field or check box enables discard, so the user can go back to the
        /// tracker's current values.
        /// </summary>
        private void somethingChanged(object sender, EventArgs e) {
            _locationWindow.discardButton.IsEnabled = true;
        }

        /// <summary>
        /// Reloads every field from LocationTracker; this fires the change handlers, so discard is
        /// disabled only at the end.
        /// </summary>
        private void discardButton_Click(object sender, RoutedEventArgs e) {
            _locationWindow.approximateSupportedCheckBox.IsChecked = LocationTracker.ApproximateSupported;
            _locationWindow.latitudeTextField.Text = LocationTracker.Latitude.ToString();
            _locationWindow.longitudeTextField.Text = LocationTracker.Longitude.ToString();
            _locationWindow.altitudeTextField.Text = LocationTracker.Altitude.ToString();
            _locationWindow.directionTextBox.Text = LocationTracker.Direction.ToString();
            _locationWindow.horizontalAccuracyTextField.Text = LocationTracker.HorizontalAccuracy.ToString();
            _locationWindow.verticalAccuracyTextField.Text = LocationTracker.VerticalAccuracy.ToString();
            _locationWindow.gpsCheckBox.IsChecked = LocationTracker.GPS;
            _locationWindow.gpsSupportedCheckBox.IsChecked = LocationTracker.GPSSupported;

            _locationWindow.discardButton.IsEnabled = false;
        }

        /// <summary>
        /// Applies the edits now; discard stays off until the next change.
        /// </summary>
        private void setButton_Click(object sender, RoutedEventArgs e) {
            setNewLocation();
            _locationWindow.discardButton.IsEnabled = false;
        }

        /// <summary>
        /// Closing the editor also applies its edits, and clearing the field lets the next click
        /// open a new editor.
        /// </summary>
        private void _locationWindow_Closing(object sender, CancelEventArgs e) {
            setNewLocation();
            _locationWindow = null;
        }

        /// <summary>
        /// Closing the location editor here also runs its Closing handler, so pending location
        /// edits are saved to the tracker.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            if (_locationWindow != null) {
                _locationWindow.Close();
            }
            if (_barcodeWindow != null) {
                _barcodeWindow.Close();
            }
        }

        /// <summary>
        /// Copies the editor into LocationTracker. Text that fails to parse for its type becomes 0,
        /// both in the tracker and in the field. For example altitude must fit Int16 (-32768 to
        /// 32767), and the accuracies must fit UInt16, so a negative accuracy becomes 0.
        /// </summary>
        private void setNewLocation() {
            LocationTracker.ApproximateSupported = _locationWindow.approximateSupportedCheckBox.IsChecked.Value;
            LocationTracker.GPSSupported = _locationWindow.gpsSupportedCheckBox.IsChecked.Value;
            LocationTracker.GPS = _locationWindow.gpsCheckBox.IsChecked.Value;

            // Double.TryParse uses the current culture, so the decimal separator follows the
            // system settings.
            double latitude;
            if (!Double.TryParse(_locationWindow.latitudeTextField.Text, out latitude)) {
                latitude = 0;
                _locationWindow.latitudeTextField.Text = "0";
            }
            double longitude;
            if (!Double.TryParse(_locationWindow.longitudeTextField.Text, out longitude)) {
                longitude = 0;
                _locationWindow.longitudeTextField.Text = "0";
            }
            double direction;
            if (!Double.TryParse(_locationWindow.directionTextBox.Text, out direction)) {
                direction = 0;
                _locationWindow.directionTextBox.Text = "0";
            }
            Int16 altitude;
            if (!Int16.TryParse(_locationWindow.altitudeTextField.Text, out altitude)) {
                altitude = 0;
                _locationWindow.altitudeTextField.Text = "0";
            }
            UInt16 horizontalAccuracy;
            if (!UInt16.TryParse(_locationWindow.horizontalAccuracyTextField.Text, out horizontalAccuracy)) {
                horizontalAccuracy = 0;
                _locationWindow.horizontalAccuracyTextField.Text = "0";
            }

            UInt16 verticalAccuracy;
            if (!UInt16.TryParse(_locationWindow.verticalAccuracyTextField.Text, out verticalAccuracy)) {
                verticalAccuracy = 0;
                _locationWindow.verticalAccuracyTextField.Text = "0";
            }

            // Tracker values are set only after every field is checked, so each one is written in
            // a single pass.
            LocationTracker.Latitude = latitude;
            LocationTracker.Longitude = longitude;
            LocationTracker.Direction = direction;
            LocationTracker.Altitude = altitude;
            LocationTracker.HorizontalAccuracy = horizontalAccuracy;
            LocationTracker.VerticalAccuracy = verticalAccuracy;
        }

        /// <summary>
        /// Each call opens a new barcode window and keeps only the latest one in _barcodeWindow.
        /// </summary>
        public void ProceedBarcodeFunction(PelredexFunctionBarcode function) {
            _barcodeWindow = new BarcodeWindow(function);
            _barcodeWindow.Show();
            _barcodeWindow.Closing += _barcodeWindow_Closing;
        }

        private void _barcodeWindow_Closing(object sender, CancelEventArgs e) {
            _barcodeWindow = null;
        }

        /// <summary>
        /// Handles arrows and Return only when no text field is being edited, a client is active,
        /// and no key is already down. Arrows start the hold and repeat logic, and Return sends a
        /// newline to the active client.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if (_textFieldEdited)
                return;
            if (_keyDown)
                return;
            if (_activeClientWindow == null)
                return;
            // Set before the switch, so any key, not only arrows, blocks further key-downs until a
            // key-up.
            _keyDown = true;
            switch (e.Key) {
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    e.Handled = true;
                    DirectionKeyDown(e.Key);
                    break;
                case Key.Return:
                    e.Handled = true;
                    _activeClientWindow.KeyPress('\n');
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Digit keys act on release, not on press.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e) {
            if (_textFieldEdited)
                return;
            if (_activeClientWindow == null)
                return;

            // Cleared on any key-up, so the next key-down is accepted.
            _keyDown = false;

            switch (e.Key) {
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    e.Handled = true;
                    // In the WPF Key enum NumPad0 is 74, so NumPad0 through NumPad9 send 0 through
                    // 9.
                    _activeClientWindow.KeyPress((int)e.Key - 74);
                    break;
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                    e.Handled = true;
                    // In the WPF Key enum D0 is 34, so the top-row digit keys also send 0 through
                    // 9.
                    _activeClientWindow.KeyPress((int)e.Key - 34);
                    break;
                case Key.Multiply:
                    e.Handled = true;
                    _activeClientWindow.KeyPress(11);
                    break;
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    e.Handled = true;
                    // Ends the hold and repeat logic started in OnKeyDown.
                    DirectionKeyUp(e.Key);
                    break;
                default:
                    break;
            }
        }

        private void rotateButton_Click_1(object sender, RoutedEventArgs e) {
            if (_activeClientWindow != null) {
                _activeClientWindow.Rotate();
            }
        }

        /// <summary>
        /// Opens the server list editor as a pseudo-modal window placed at about the centre of this
        /// one, assuming a 200 by 250 size. The main window stays disabled until Save or Cancel
        /// runs.
        /// </summary>
        private void RectangleButton_Click_1(object sender, RoutedEventArgs e) {
            var window = new ServerListEditWindow();
            window.Source = this._serverList;
            window.SelectedIndex = this.serverBox.SelectedIndex;
            window.Save += SaveServerList;
            window.Cancel += CancelServerList;
            window.Left = this.Left + (this.ActualWidth - 200) / 2;
            window.Top = this.Top + (this.ActualHeight - 250) / 2;
            window.Show();
            this.IsEnabled = false;
            _currentModalWindow = window;
        }

        /// <summary>
        /// Replaces the server list with the edited one and re-enables the main window. Setting the
        /// selection last may raise serverBox_SelectionChanged_1, which is what applies and saves
        /// the chosen server.
        /// </summary>
        private void SaveServerList(object sender, List<DrabeRen> list, int selectedIndex) {
            _serverList = list;
            serverBox.ItemsSource = _serverList;
            serverBox.Items.Refresh();
            _currentModalWindow = null;
            this.IsEnabled = true;
            serverBox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Cancel keeps the previous list and only re-enables the main window.
        /// </summary>
        private void CancelServerList(object sender, List<DrabeRen> list, int selectedIndex) {
            _currentModalWindow = null;
            this.IsEnabled = true;
        }

        /// <summary>
        /// Index -1 means no selection: it is used by the "-server" argument and after declining
        /// the question, and is ignored here. If any client is connected the user is asked first,
        /// because the change logs every client off. Otherwise the server is applied to every
        /// client and saved at once.
        /// </summary>
        private void serverBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e) {
            if (serverBox.SelectedIndex == -1)
                return;

            // One connected client is enough to ask the question; the loop returns after showing
            // it.
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null && cw.IsConnected) {
                    var window = new YesNoWindow();
                    window.Content = "All clients will be\ndisconnected.\nAre you sure?";
                    window.OnYes += ApplySelectedServer;
                    window.OnNo += DiscardSelectedServer;
                    this.IsEnabled = false;
                    window.Left = this.Left + (this.ActualWidth - 200) / 2;
                    window.Top = this.Top + 50;
                    window.Show();
                    _currentModalWindow = window;
                    return;
                }
            }
            // The index refers to _serverList, which is the box's ItemsSource.
            _selectedServer = _serverList.ElementAt(serverBox.SelectedIndex);
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null) {
                    cw.SelectedServer = _selectedServer;
                }
            }
            serverBox.DefaultContent = _selectedServer.ServerName;
            Serialize();
        }

        /// <summary>
        /// The Yes path: every client is logged off before it gets the new server, then the choice
        /// is saved.
        /// </summary>
        private void ApplySelectedServer() {
            this.IsEnabled = true;
            _currentModalWindow = null;
            _selectedServer = _serverList.ElementAt(serverBox.SelectedIndex);
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null) {
                    cw.Logoff();
                    cw.SelectedServer = _selectedServer;
                }
            }
            serverBox.DefaultContent = _selectedServer.ServerName;
            Serialize();
        }

        /// <summary>
        /// The No path clears the box selection; the selection event this raises hits the -1 early
        /// return.
        /// </summary>
        private void DiscardSelectedServer() {
            this.IsEnabled = true;
            _currentModalWindow = null;
            serverBox.SelectedIndex = -1;
        }

        /// <summary>
        /// While a dialog has the main window disabled, activating the main window brings that
        /// dialog to the front.
        /// </summary>
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            if (!this.IsEnabled)
                _currentModalWindow.Activate();
        }

        /// <summary>
        /// Shows the matching on-screen keyboard: the basic keyboard in Basic mode, the native one
        /// in other modes only if the client has a keyboard, and none when no client is active.
        /// </summary>
        public void UpdateKeyboard() {
            if (_activeClientWindow == null) {
                this.nativeBasicKeyboard.Visibility = Visibility.Hidden;
                this.basicKeyboard.Visibility = Visibility.Hidden;
            } else if (_activeClientWindow.UIMode == PelredexUIMode.Basic) {
                this.nativeBasicKeyboard.Visibility = Visibility.Hidden;
                this.basicKeyboard.Visibility = Visibility.Visible;
            } else {
                if (_activeClientWindow.HasKeyboard) {
                    this.nativeBasicKeyboard.Visibility = Visibility.Visible;
                    this.basicKeyboard.Visibility = Visibility.Hidden;
                } else {
                    this.nativeBasicKeyboard.Visibility = Visibility.Hidden;
                    this.basicKeyboard.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Writes the server list, selected server, channels, directory version, box selection,
        /// client descriptors and window layout, in that order. Deserialize reads them back in the
        /// same order, so a change to one must match the other.
        /// </summary>
        private void Serialize() {
            // Skipped while loading, because restoring the box selection raises events that would
            // save a partly loaded state.
            if (_deserializing)
                return;
            List<ClientDescr> clientList = new List<ClientDescr>();
            MainWindowDescr mainWindow = new MainWindowDescr {
                Width = this.Width,
                Height = this.Height,
                BasicKeyboaardPosition = new PelredexPoint(Canvas.GetLeft(basicKeyboard), Canvas.GetTop(basicKeyboard)),
                NBKeyboardPosition = new PelredexPoint(Canvas.GetLeft(nativeBasicKeyboard), Canvas.GetTop(nativeBasicKeyboard))
            };
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null) {
                    clientList.Add(cw.GetClientDescr());
                }
            }
            // Written to a ".temp" file first, then swapped in, so a failed write leaves the
            // previous save untouched.
            using (FileStream saveFile = File.Create(pelredexSavePath + ".temp")) {
                try {
                    BinaryFormatter binary = new BinaryFormatter();
                    binary.Serialize(saveFile, this._serverList);
                    binary.Serialize(saveFile, this._selectedServer);
                    binary.Serialize(saveFile, this._channelList);
                    binary.Serialize(saveFile, this._directoryVersion);
                    binary.Serialize(saveFile, serverBox.SelectedIndex);
                    binary.Serialize(saveFile, clientList);
                    binary.Serialize(saveFile, mainWindow);
                } finally {
                    saveFile.Close();
                }
                // File.Replace keeps the old save as ".bac"; on first save there is nothing to
                // replace, so the file is moved instead.
                if (File.Exists(pelredexSavePath)) {
                    File.Replace(pelredexSavePath + ".temp", pelredexSavePath, pelredexSavePath + ".bac");
                } else {
                    File.Move(pelredexSavePath + ".temp", pelredexSavePath);
                }
            }
        }

        /// <summary>
        /// Restores state from the save file, or from the ".bac" backup when the main file is
        /// missing; with neither, defaults stay. Any read error stops loading at that point and
        /// keeps whatever was already restored.
        /// </summary>
        private void Deserialize() {
            _deserializing = true;
            try {
                // The backup is renamed to the main name, so later saves use it as the file to
                // replace.
                if (!File.Exists(pelredexSavePath)) {
                    if (File.Exists(pelredexSavePath + ".bac")) {
                        File.Move(pelredexSavePath + ".bac", pelredexSavePath);
                    } else {
                        return;
                    }
                }
                BinaryFormatter binary = new BinaryFormatter();
                using (FileStream saveFile = File.OpenRead(pelredexSavePath)) {
                    try {
                        _serverList = (List<DrabeRen>)binary.Deserialize(saveFile);
                        _selectedServer = (DrabeRen)binary.Deserialize(saveFile);
                        var tmpChannelList = (List<PelredexChannel>)binary.Deserialize(saveFile);
                        // A saved empty channel list is ignored, keeping the default single
                        // channel.
                        if (tmpChannelList.Count > 0) {
                            this._channelList = tmpChannelList;
                        }
                        this._directoryVersion = (uint)binary.Deserialize(saveFile);
                        serverBox.ItemsSource = _serverList;
                        serverBox.DefaultContent = _selectedServer.ServerName;
                        // ItemsSource is set before the index so the index refers to the loaded
                        // list.
                        serverBox.SelectedIndex = (int)binary.Deserialize(saveFile);
                        var clientList = (List<ClientDescr>)binary.Deserialize(saveFile);
                        // Each saved client is rebuilt with the loaded server, channels and
                        // directory version, and added without PlaceWindow, so it keeps its own
                        // saved position.
                        foreach (var clientDescr in clientList) {
                            var client = new ClientWindow(this, clientDescr);
                            client.SelectedServer = _selectedServer;
                            client.Channels = this._channelList;
                            client.DirectoryVersion = this._directoryVersion;
                            client.Closed += clientWindow_Closed;
                            canvasDrag.AddItem(client);
                        }
                        // Window size and keyboard positions come last, matching their place in
                        // Serialize.
                        var window = (MainWindowDescr)binary.Deserialize(saveFile);
                        this.Width = window.Width;
                        this.Height = window.Height;
                        Canvas.SetLeft(basicKeyboard, window.BasicKeyboaardPosition.X);
                        Canvas.SetTop(basicKeyboard, window.BasicKeyboaardPosition.Y);
                        Canvas.SetLeft(nativeBasicKeyboard, window.NBKeyboardPosition.X);
                        Canvas.SetTop(nativeBasicKeyboard, window.NBKeyboardPosition.Y);
                    } catch { } finally {
                        saveFile.Close();
                    }
                }
            } finally {
                _deserializing = false;
            }
        }

        /// <summary>
        /// Handler for the global "Exit" event: saves state and stops the push server if it was
        /// started.
        /// </summary>
        public void OnExit(object obj, EventArgs args) {
            Serialize();
            if (_pushServer != null) {
                _pushServer.Stop();
            }
        }

        public void BeginEdit(object obj, EventArgs args) {
            _textFieldEdited = true;
        }

        public void EndEdit(object obj, EventArgs args) {
            _textFieldEdited = false;
        }

        /// <summary>
        /// Exact, case-sensitive name match against the current client windows.
        /// </summary>
        private bool CheckClientName(string name) {
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null && cw.ClientName.Equals(name)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the first unused default name: "Untitled", then "Untitled1", "Untitled2" and so
        /// on. For example, with "Untitled" and "Untitled1" taken, the loop tries "Untitled1" and
        /// then stops at "Untitled2".
        /// </summary>
        private void newClientButton_Click(object sender, RoutedEventArgs e) {
            int defaultClientNumber = 1;
            string defaultClientName = "Untitled";
            while (!CheckClientName(defaultClientName)) {
                defaultClientName = "Untitled" + defaultClientNumber++;
            }
            // The dialog gets the size list and a random client id, and the main window stays
            // disabled until it is added or cancelled.
            var window = new NewClientWindow(defaultClientName, _sizeList, (uint)_random.Next());
            window.NewClientAdded += newClientWindow_NewClientAdded;
            window.NewClientCanceled += newClientWindow_NewClientCanceled;
            window.Left = this.Left + (this.Width - window.Width) / 2;
            window.Top = this.Top + 50;
            _currentModalWindow = window;
            this.IsEnabled = false;
            _currentModalWindow.Show();
        }

        private void newClientWindow_NewClientCanceled(object arg1, NewClientEventArgs arg2) {
            this.IsEnabled = true;
            _currentModalWindow = null;
        }

        /// <summary>
        /// Builds the client from the dialog's choices, gives it the shared server, channels and
        /// directory version, places it, then saves.
        /// </summary>
        private void newClientWindow_NewClientAdded(object arg1, NewClientEventArgs arg2) {
            this.IsEnabled = true;
            _currentModalWindow = null;

            var newClient = new ClientWindow(this,
                new ClientDescr {
                    ClientName = arg2.Name,
                    ClientId = arg2.ClientID,
                    ScreenSize = arg2.Size,
                    ColorScheme = arg2.ColorScheme,
                    UIMode = arg2.UIMode
                });
            newClient.SelectedServer = _selectedServer;
            newClient.DirectoryVersion = this._directoryVersion;
            newClient.Channels = this._channelList;
            newClient.Closed += clientWindow_Closed;
            PlaceWindow(newClient);
            Serialize();
        }

        /// <summary>
        /// Adds the client and positions it. With an active client it tries a random spot beside
        /// the active one, on the side with more room. If that side is too narrow it tries above or
        /// below instead. With no active client the spot is random on the whole canvas. The new
        /// client becomes the active one.
        /// </summary>
        private void PlaceWindow(ClientWindow window) {
            canvasDrag.AddItem(window);
            // Forces a layout pass so the new window's ActualWidth and ActualHeight are known
            // before they are used.
            window.UpdateLayout();
            double newLeftTop = 0;
            double newTopTop = 0;

            // Gaps are checked against the active client's size. Example: canvas 1000 wide, active
            // client at left 100 and 320 wide, so rightBorder is 420. The right gap is 580 and
            // wider than the left gap of 100, so left becomes 420 plus a random share of 260.
            if (_activeClientWindow != null) {
                double rightBorder = Canvas.GetLeft(_activeClientWindow) + _activeClientWindow.ActualWidth;
                double bottomBorder = Canvas.GetTop(_activeClientWindow) + _activeClientWindow.ActualHeight;
                bool isPlaced = false;
                bool replaceTop = false;

                // The wider of the left and right gaps is chosen; when it is narrower than the
                // active client, the window is pushed to that edge and placement moves on to the
                // vertical check.
                if (Canvas.GetLeft(_activeClientWindow) < (canvasDrag.ActualWidth - rightBorder)) {
                    double widthSpace = canvasDrag.ActualWidth - rightBorder;
                    if (widthSpace < _activeClientWindow.ActualWidth) {
                        newLeftTop = canvasDrag.ActualWidth - _activeClientWindow.ActualWidth;
                    } else {
                        isPlaced = true;
                        newLeftTop = rightBorder + _random.NextDouble() * (widthSpace - _activeClientWindow.ActualWidth);
                    }
                } else {
                    double widthSpace = Canvas.GetLeft(_activeClientWindow);
                    if (widthSpace < _activeClientWindow.ActualWidth) {
                        newLeftTop = 0;
                    } else {
                        isPlaced = true;
                        newLeftTop = _random.NextDouble() * (widthSpace - _activeClientWindow.ActualWidth);
                    }
                }

                // Horizontal success means any height is fine; otherwise the vertical gaps above
                // and below are tried the same way.
                if (isPlaced) {
                    newTopTop = _random.NextDouble() * (canvasDrag.ActualHeight - window.ActualHeight);
                } else if (Canvas.GetTop(_activeClientWindow) < canvasDrag.ActualHeight - bottomBorder) {
                    double heightSpace = canvasDrag.ActualHeight - bottomBorder;
                    if (heightSpace < _activeClientWindow.ActualHeight) {
                        newTopTop = canvasDrag.ActualHeight - _activeClientWindow.ActualHeight;
                    } else {
                        replaceTop = true;
                        newTopTop = bottomBorder + _random.NextDouble() * (heightSpace - _activeClientWindow.ActualHeight);
                    }
                } else {
                    double heightSpace = Canvas.GetTop(_activeClientWindow);
                    if (heightSpace < _activeClientWindow.ActualHeight) {
                        newTopTop = 0;
                    } else {
                        replaceTop = true;
                        newTopTop = _random.NextDouble() * (heightSpace - _activeClientWindow.ActualHeight);
                    }
                }

                // A vertical fit frees the horizontal position, so left is redrawn over the whole
                // canvas width.
                if (replaceTop) {
                    newLeftTop = _random.NextDouble() * (canvasDrag.ActualWidth - window.ActualWidth);
                }

                // The old active client is turned off before the new one is marked active below.
                _activeClientWindow.IsActive = false;
            } else {
                newLeftTop = _random.NextDouble() * (canvasDrag.ActualWidth - window.ActualWidth);
                newTopTop = _random.NextDouble() * (canvasDrag.ActualHeight - window.ActualHeight);
            }

            // A window larger than the canvas gives a negative range, so both coordinates are
            // clamped to 0.
            if (newLeftTop < 0) {
                newLeftTop = 0;
            }

            if (newTopTop < 0.0) {
                newTopTop = 0;
            }

            Canvas.SetLeft(window, newLeftTop);
            Canvas.SetTop(window, newTopTop);

            // The new client takes over keys from here on.
            _activeClientWindow = window;
            _activeClientWindow.IsActive = true;
        }

        /// <summary>
        /// Stores the new channel list and directory version, hands both to every client, and
        /// saves. All clients share the same list object.
        /// </summary>
        public void UpdateChannels(List<PelredexChannel> channelsList, uint directoryVersion) {
            this._channelList = channelsList;
            this._directoryVersion = directoryVersion;
            // An empty list gets one entry added to the list passed in, so clients always have a
            // channel.
            if (_channelList.Count == 0) {
                _channelList.Add(new PelredexChannel(0, 1, "App 1"));
            }
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null) {
                    cw.Channels = _channelList;
                    cw.DirectoryVersion = _directoryVersion;
                }
            }
            Serialize();
        }

        /// <summary>
        /// Logs off every client window, connected or not.
        /// </summary>
        private void disconnectButton_Click(object sender, RoutedEventArgs e) {
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null) {
                    cw.Logoff();
                }
            }
        }

        /// <summary>
        /// Logs in every client window; the "-connect" argument ends up here too.
        /// </summary>
        private void connectButton_Click(object sender, RoutedEventArgs e) {
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null) {
                    cw.Login();
                }
            }
        }

        /// <summary>
        /// If the closed window was active another client is picked; the keyboards are hidden only
        /// when no client is left.
        /// </summary>
        private void clientWindow_Closed(object sender, EventArgs args) {
            if (_activeClientWindow == sender) {
                _activeClientWindow = null;
            }
            SetActiveWindow();
            if (_activeClientWindow == null) {
                UpdateKeyboard();
            }
        }

        /// <summary>
        /// Keeps the current active client if there is one; otherwise the first client in canvas
        /// order becomes active.
        /// </summary>
        private void SetActiveWindow() {
            if (_activeClientWindow != null) {
                return;
            }
            foreach (var c in this.canvasDrag.Children) {
                var cw = c as ClientWindow;
                if (cw != null) {
                    _activeClientWindow = cw;
                    cw.IsActive = true;
                    return;
                }
            }
        }
    }
}
