/*
 * Runs the client side of a Pelredex session: it logs in over a NetworkDispatcher, feeds incoming
 * bytes to a PelredexParser and renders the commands it returns in the ClientWindow. Replies and
 * user input go back as PelredexMessage objects built from the client id and the connection id
 * received at login. In NativeBasic mode screens arrive as PelredexNBScreen objects; in other
 * modes a PelredexBPicDescriptor is drawn and navigated with keypad keys, a star flag and a
 * control mode. After every redraw, _currentDictionary is rebuilt from the drawn controls, and
 * GetControlData, GetSessionData and ProcessSessionData serialise or restore control values
 * through that dictionary. Image descriptors come from a persistent cache and from the latest
 * message, and callbacks wait on image ids until a descriptor is available.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ObdeNix.Client;
using ObdeNix.Data;
using ObdeNix.PelredexFunctions;
using ObdeNix.PelredexObjects;
using ObdeNix.PelredexObjects.Basic;
using ObdeNix.PelredexObjects.NativeBasic;

namespace ObdeNix.Client
{
  public class ClientDispatcher : IDispatcher
  {
    #region Constants

    private const ushort DebugVersion = 0;

    private const ushort ReleaseVersion = 1;

    #endregion Constants

    #region Private Fields

    /// <summary>
    /// The window that receives rendered elements, channel lists and the Waiting, Running or
    /// Disconnected state; its Closed event triggers logoff.
    /// </summary>
    private ClientWindow _clientWindow;

    private NetworkDispatcher _networkDispatcher = new NetworkDispatcher();

    private PelredexParser _parser = new PelredexParser();

    private PelredexUIMode _uiMode;

    /// <summary>
    /// Sent as the first 32-bit field of every outgoing message header.
    /// </summary>
    private uint _clientId;

    /// <summary>
    /// Set from the "Connection Id" field of each login reply and sent with every later message so
    /// the server can match it to the session.
    /// </summary>
    private uint _connectionId;

    /// <summary>
    /// Written only through DirectoryVersion and sent in the directory-version section of each
    /// login request.
    /// </summary>
    private uint _directoryVersion;

    private PelredexImageCache _imageCache = new PelredexImageCache();

    /// <summary>
    /// Image descriptors from the most recent image list. Rebuilt on each such list, unlike
    /// _imageCache, which keeps entries across messages.
    /// </summary>
    private Dictionary<uint, PelredexImageDescr> _images = new Dictionary<uint, PelredexImageDescr>();

    /// <summary>
    /// Callbacks waiting for an image id. A new NativeBasic screen clears them; otherwise they run
    /// once the id is found in the cache or in _images.
    /// </summary>
    private Dictionary<uint, Action<PelredexImageDescr>> _imageRequests = new Dictionary<uint, Action<PelredexImageDescr>>();

    /// <summary>
    /// Null before the first connect and after a refused login, which makes the next ConnectToApp
    /// perform a full Login.
    /// </summary>
    private AppDescriptor _currentApp;

    /// <summary>
    /// Maps control id to control for the screen or picture currently shown. It is cleared and
    /// refilled after every draw, so session data must be applied only after that rebuild.
    /// </summary>
    private Dictionary<ushort, PelredexNBObject> _currentDictionary = new Dictionary<ushort, PelredexNBObject>();

    /// <summary>
    /// Set by key 11 in Basic mode. The next digit is swallowed, and the next direction key changes
    /// zoom instead of panning; either one clears the flag.
    /// </summary>
    private bool _starPressed;

    private PelredexLocationTracker _locationTracker;

    /// <summary>
    /// True when this client has just sent its own control values with an event. The next screen
    /// then does not restore local values, because the server's reply already reflects them.
    /// </summary>
    private bool _commandSent;

    /// <summary>
    /// The last NativeBasic screen, kept so Rotate can redraw it at the new size.
    /// </summary>
    private PelredexNBScreen _currentScreen;

    private FrameworkElement _screenControl;

    /// <summary>
    /// The Basic-mode picture being shown. Key, zoom, focus and session-data handling all read it
    /// and do nothing or return early while it is null.
    /// </summary>
    private PelredexBPicDescriptor _currentPic;

    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// Wires network data and errors to OnData and OnException, and window closing to OnExit. It
    /// also gives the parser the UI mode and a back-reference to this dispatcher.
    /// </summary>
    public ClientDispatcher(ClientWindow clientWindow, uint clientId, PelredexUIMode uiMode)
    {
      _locationTracker = new PelredexLocationTracker(this);
      _clientWindow = clientWindow;
      _uiMode = uiMode;
      _clientId = clientId;
      _networkDispatcher.OnRecieveData += OnData;
      _networkDispatcher.OnException += OnException;
      _clientWindow.Closed += OnExit;

      _parser.UIMode = uiMode;
      _parser.Dispatcher = this;
    }

    #endregion Public Constructors

    #region Public Properties

    public uint DirectoryVersion
    {
      set
      {
        _directoryVersion = value;
      }
    }

    public uint ClientId
    {
      get
      {
        return _clientId;
      }
    }

    public PelredexUIMode UIMode
    {
      get
      {
        return _uiMode;
      }
    }

    public PelredexLocationTracker LocationTracker
    {
      get
      {
        return _locationTracker;
      }
    }

    #endregion Public Properties

    public bool IsConnected
    {
      get
      {
        return _networkDispatcher.IsConnected;
      }
    }

    /// <summary>
    /// Kept on the parser. Login reads it and sends 0 when the value is negative.
    /// </summary>
    public PelredexUIColorScheme ColorScheme
    {
      get
      {
        return _parser.ColorScheme;
      }
      set
      {
        _parser.ColorScheme = value;
      }
    }

    /// <summary>
    /// Chooses between a fresh Login (no connection or no current app), a logoff followed by a
    /// login (different IP or port), and a channel switch on the same connection (same endpoint).
    /// The window shows Waiting until the next command arrives.
    /// </summary>
    public void ConnectToApp(AppDescriptor app)
    {
      if (!_networkDispatcher.IsConnected || _currentApp == null)
      {
        System.Console.WriteLine("Login");
        Login(app);
      }
      else if (app.Ip != _currentApp.Ip || app.Port != _currentApp.Port)
      {
        LogOff();
        Login(app);
      }
      else
      {
        System.Console.WriteLine("Switch");
        SwitchToApp(app.ServiceId);
      }

      _currentApp = app;
      _clientWindow.ClientState = ClientState.Waiting;
    }

    /// <summary>
    /// Opens a new connection, then sends one login message with the client id and service id. It
    /// is followed by the optional certificate pair, the directory version, and the client info:
    /// screen size, UI mode, color scheme, a fixed accuracy of 5, the culture LCID and the UTC
    /// offset.
    /// </summary>
    private void Login(AppDescriptor app)
    {
      _networkDispatcher.CreateNewConnection(app.Ip, app.Port);
      PelredexMessage commandData = new PelredexMessage(PelredexCode.KCmdLogin);

      commandData.Add32(_clientId);
      commandData.Add32(app.ServiceId);
      commandData.Down(PelredexCode.KCmdLoginReq);

      // Certificate id 0 means none, and the certificate pair is then omitted entirely.
      if (app.CertificateId != 0)
      {
        commandData.Add32(app.CertificateId);
        commandData.Add32(0);
      }

      commandData.StartNewSection(PelredexCode.KCmdDirectoryVersion);
      commandData.Add32(_directoryVersion);

      commandData.StartNewSection(PelredexCode.KCmdClientInfo);
      commandData.Add16((ushort)_clientWindow.ActualScreenWidth);
      commandData.Add16((ushort)_clientWindow.ActualScreenHeight);
      commandData.Add8((byte)_uiMode);

      int tempColorScheme = (int)ColorScheme;
      commandData.Add8((byte)(tempColorScheme < 0 ? 0 : tempColorScheme)); // server supported
      commandData.Add8(5); // position accuracy
      commandData.Add16((ushort)CultureInfo.CurrentCulture.LCID);
      // BaseUtcOffset ignores daylight saving. A negative offset wraps when cast to ushort, so
      // -300 minutes is sent as 65236.
      var offset = TimeZoneInfo.Local.BaseUtcOffset;
      commandData.Add16((ushort)(offset.TotalMinutes));

      _networkDispatcher.SendData(commandData.FinalizeMessage());
    }

    private uint CreateAccessKey(uint seed, uint certificateId)
    {
      return seed ^ certificateId ^ _clientId;
    }

    /// <summary>
    /// Asks the server to move the existing connection to service num. It carries the current
    /// session data, so control values can travel with the switch, and it stops location tracking
    /// for the old service.
    /// </summary>
    public void SwitchToApp(uint num)
    {
      PelredexMessage commandData = new PelredexMessage(PelredexCode.KCmdLogin);

      commandData.Add32(_clientId);
      commandData.Add32(_connectionId);
      commandData.Down(PelredexCode.KCmdSwitchChannel);
      commandData.Add32(num);
      commandData.StartNewSection(PelredexCode.KCmdSessionData);
      commandData.AddData(GetSessionData());

      _networkDispatcher.SendData(commandData.FinalizeMessage());
      _locationTracker.StopTracking();
    }

    /// <summary>
    /// The logoff message is sent only while connected, but the disconnect, the Disconnected state
    /// and the tracking stop happen in every case.
    /// </summary>
    public void LogOff()
    {
      if (_networkDispatcher.IsConnected)
      {
        PelredexMessage commandData = new PelredexMessage(PelredexCode.KCmdLogin, _clientId, _connectionId);

        commandData.Down(PelredexCode.KCmdLogoff);
        commandData.StartNewSection(PelredexCode.KCmdSessionData);
        commandData.AddData(GetSessionData());

        _networkDispatcher.SendData(commandData.FinalizeMessage());
      }

      _networkDispatcher.Disconnect();

      _clientWindow.ClientState = ClientState.Disconnected;
      _locationTracker.StopTracking();
    }

    /// <summary>
    /// Network errors mark the client as disconnected, stop tracking and clear the parser, so no
    /// partial data is carried into a later connection.
    /// </summary>
    private void OnException(Exception e)
    {
      _clientWindow.ClientState = ClientState.Disconnected;
      _locationTracker.StopTracking();
      _parser.Clear();
    }

    /// <summary>
    /// Received bytes go to the parser, and once it reports a result every ready command is drained
    /// in order. Each command, even a null one, sets the window to Running.
    /// </summary>
    private void OnData(byte[] data, int size)
    {
      if (_parser.ProcessData(data, size))
      {
        while (_parser.HasData())
        {
          PelredexCommand command;
          command = _parser.GetCommand();
          _clientWindow.ClientState = ClientState.Running;
          if (command != null)
          {
            switch (command.Code)
            {
              case PelredexCode.KCmdPic:
                if (_uiMode == PelredexUIMode.NativeBasic)
                {
                  ProcessNBCommand(command);
                }
                else
                {
                  // Outside NativeBasic mode, picture commands are expected to parse as
                  // PelredexBPicDescriptor; the cast throws otherwise.
                  ProcessBasicCommand((PelredexBPicDescriptor)command);
                }
                break;

              case PelredexCode.KCmdLogin:
                ProcessLoginData(command);
                break;

              case PelredexCode.KCmdFunc:
                ProcessFunctionData(command);
                break;

              case PelredexCode.KCmdPing:
                // Echoes the ping's "Data" field back to the server unchanged.
                PelredexMessage commandData = new PelredexMessage(PelredexCode.KCmdPing);
                commandData.AddData(command.GetFieldByName("Data") as byte[]);
                _networkDispatcher.SendData(commandData.FinalizeMessage());
                break;

              case PelredexCode.KCmdEvent:
                break;
            }
            System.Console.WriteLine(command.Code.ToString());
          }
        }
      }
    }

    /// <summary>
    /// Stores the connection id, then walks the sub-commands: a non-zero response code clears
    /// _currentApp, and a directory updates the window's channel list and version.
    /// </summary>
    private void ProcessLoginData(PelredexCommand command)
    {
      _connectionId = (uint)command.GetFieldByName("Connection Id");

      foreach (PelredexCommand cmd in command)
      {
        switch (cmd.Code)
        {
          case PelredexCode.KCmdLoginResponse:
            // A refused login leaves the connection waiting for another login request.
            if ((byte)cmd.GetFieldByName("Code") != 0)
            {
              // With no current app, the next ConnectToApp takes the Login branch instead of
              // trying to switch channels.
              _currentApp = null;
            }
            break;

          case PelredexCode.KCmdDirectory:
            _clientWindow.UpdateChannels(new List<PelredexChannel>(cmd.GetFieldByName("Channel List") as IEnumerable<PelredexChannel>), (uint)cmd.GetFieldByName("Version"));
            break;
        }
      }
    }

    /// <summary>
    /// Sends a control event for the activated control, ignored when disconnected or when the
    /// window is inactive. With at least one control entry, marker 2 and the control data follow
    /// the id; otherwise marker 1 and only the id are sent.
    /// </summary>
    public void OnControlEvent(object sender, PelredexControlEventArgs args)
    {
      if (!_networkDispatcher.IsConnected || !_clientWindow.IsActive)
      {
        return;
      }

      RawData sessionData = GetControlData();
      _commandSent = true;

      PelredexMessage commandData = new PelredexMessage(PelredexCode.KCmdEvent, _clientId, _connectionId);

      commandData.Down(PelredexCode.KCmdControlEvent);

      // GetControlData always returns its two-byte count, so a Count above 2 means at least one
      // control wrote data.
      if (sessionData.Count > 2)
      {
        commandData.Add16(2);
        commandData.Add16(args.PelredexObject.ControlId);
        commandData.StartNewSection(PelredexCode.KCmdControlData);
        commandData.AddData(sessionData);
      }
      else
      {
        commandData.Add16(1);
        commandData.Add16(args.PelredexObject.ControlId);
      }

      _networkDispatcher.SendData(commandData.FinalizeMessage());
      _clientWindow.ClientState = ClientState.Waiting;
    }

    /// <summary>
    /// Keys 0–10 are digits, with 10 treated as enter. Keys 11 and 12 switch the star flag and
    /// control mode in Basic mode, and 58, 56, 52 and 54 map to up, right, down and left.
    /// </summary>
    public void KeyPress(int keyNumber)
    {
      if ((keyNumber >= 0 && keyNumber <= 10))
      {
        if (_uiMode == PelredexUIMode.NativeBasic)
        {
          OnKeyEvent(keyNumber);
        }
        else if (_starPressed)
        {
          _starPressed = false;
        }
        else
        {
          if (_currentPic == null)
          {
            return;
          }
          if (_currentPic.ControlMode)
          {
            // In control mode, key 10 goes to the picture's EnterPress, and other digits are sent
            // only when the picture reports no edit in progress.
            if (keyNumber == 10)
            {
              _currentPic.EnterPress();
            }
            else if (!_currentPic.IsEdited())
            {
              OnKeyEvent(keyNumber);
            }
          }
          else
          {
            OnKeyEvent(keyNumber);
          }
        }
      }
      else
      {
        if (keyNumber == 11 || keyNumber == 12)
        {
          if (_uiMode == PelredexUIMode.NativeBasic || _currentPic == null)
          {
            return;
          }

          // In control mode, key 11 sets the star flag and key 12 does not; both leave control
          // mode and remove focus.
          if (_currentPic.ControlMode)
          {
            switch (keyNumber)
            {
              case 11:
                _starPressed = true;
                _currentPic.ControlMode = false;
                break;

              case 12:
                _currentPic.ControlMode = false;
                break;
            }
            _currentPic.RemoveFocus();
            return;
          }
          else
          {
            // With star pending, key 11 cancels it and key 12 cancels it and enters control mode
            // with a new focus. Without star, key 11 sets it and key 12 enters control mode.
            if (_starPressed)
            {
              switch (keyNumber)
              {
                case 11:
                  _starPressed = false;
                  break;

                case 12:
                  _starPressed = false;
                  _currentPic.ControlMode = true;
                  _currentPic.SetNewFocus();
                  break;
              }
              _starPressed = false;
              return;
            }
            else
            {
              switch (keyNumber)
              {
                case 11:
                  _starPressed = true;
                  break;

                case 12:
                  _currentPic.ControlMode = true;
                  _currentPic.SetNewFocus();
                  break;
              }
            }
          }
        }

        // Keys 11 and 12 reach this switch too but match no case, so they cause no movement.
        switch (keyNumber)
        {
          case 58:
            MoveByDirectionKey(Key.Up);
            break;

          case 56:
            MoveByDirectionKey(Key.Right);
            break;

          case 52:
            MoveByDirectionKey(Key.Down);
            break;

          case 54:
            MoveByDirectionKey(Key.Left);
            break;
        }
      }
    }

    /// <summary>
    /// In Basic mode only. In control mode the key moves focus; with star pending, Up and Down
    /// change zoom; otherwise the picture pans.
    /// </summary>
    public void MoveByDirectionKey(Key directionKey)
    {
      if (_uiMode == PelredexUIMode.NativeBasic || _currentPic == null)
      {
        return;
      }
      if (_currentPic.ControlMode)
      {
        switch (directionKey)
        {
          case Key.Up:
            _currentPic.MoveFocus(FocusNavigationDirection.Up);
            break;

          case Key.Right:
            _currentPic.MoveFocus(FocusNavigationDirection.Right);
            break;

          case Key.Down:
            _currentPic.MoveFocus(FocusNavigationDirection.Down);
            break;

          case Key.Left:
            _currentPic.MoveFocus(FocusNavigationDirection.Left);
            break;
        }
      }
      else
      {
        ChangeZoomEventArgs args;
        byte temp;
        if (_starPressed)
        {
          switch (directionKey)
          {
            case Key.Down:
              temp = _currentPic.ZoomFactor;
              // Down is refused at zoom 252 and Up at zoom 4. Because the value is a byte, Down
              // from 0 sends 255 as the new zoom.
              if (temp != 252)
              {
                // The request carries the current zoom, buffer base, picture id and position with
                // the new zoom; the view is not changed locally.
                args = new ChangeZoomEventArgs();
                args.ZoomFactor = temp;
                args.BufferBaseX = _currentPic.BufferBaseX;
                args.BufferBaseY = _currentPic.BufferBaseY;
                args.PicId = _currentPic.PicId;
                temp -= 1;
                args.NewZoom = temp;
                args.PositionX = _currentPic.PositonX;
                args.PositionY = _currentPic.PositonY;
                OnChangeZoom(args);
              }
              break;

            case Key.Up:
              temp = _currentPic.ZoomFactor;
              if (temp != 4)
              {
                args = new ChangeZoomEventArgs();
                args.ZoomFactor = temp;
                args.BufferBaseX = _currentPic.BufferBaseX;
                args.BufferBaseY = _currentPic.BufferBaseY;
                args.PicId = _currentPic.PicId;
                temp += 1;
                args.NewZoom = temp;
                args.PositionX = _currentPic.PositonX;
                args.PositionY = _currentPic.PositonY;
                OnChangeZoom(args);
              }
              break;
          }
          // Any direction key clears the star flag, including Left and Right, which do not change
          // zoom.
          _starPressed = false;
        }
        else
        {
          switch (directionKey)
          {
            case Key.Up:
              _currentPic.MoveTop();
              break;

            case Key.Right:
              _currentPic.MoveRight();
              break;

            case Key.Down:
              _currentPic.MoveBottom();
              break;

            case Key.Left:
              _currentPic.MoveLeft();
              break;
          }
        }
      }
    }

    /// <summary>
    /// Sends a key event carrying an 8-bit key code and the same value as a 16-bit code. Digit n
    /// becomes the character code of '0' + n, so 7 gives 55, and 10 becomes 13.
    /// </summary>
    internal void OnKeyEvent(int key)
    {
      if (!_networkDispatcher.IsConnected)
      {
        return;
      }

      _commandSent = true;

      RawData sessionData = GetControlData();
      PelredexMessage commandData = new PelredexMessage(PelredexCode.KCmdEvent, _clientId, _connectionId);

      commandData.Down(PelredexCode.KCmdKeyEvent);
      byte keyCode = 0;
      ushort unicodeValue = 0;

      switch (key)
      {
        case 10:
          keyCode = 13;
          break;

        default:
          keyCode = (byte)('0' + key);
          break;
      }

      unicodeValue = keyCode;

      commandData.Add8(keyCode);
      commandData.Add16(unicodeValue);
      // When controls have data, marker 2, the focused control id and the control data follow;
      // otherwise only marker 0 is sent. In Basic mode GetFocusedControlID reads _currentPic,
      // which must then be set.
      if (sessionData.Count > 2)
      {
        commandData.Add16(2);
        commandData.Add16(GetFocusedControlID());
        commandData.StartNewSection(PelredexCode.KCmdControlData);
        commandData.AddData(sessionData);
      }
      else
      {
        commandData.Add16(0);
      }
      _networkDispatcher.SendData(commandData.FinalizeMessage());
      _clientWindow.ClientState = ClientState.Waiting;
    }

    private void OnExit(object obj, EventArgs args)
    {
      _locationTracker.StopTracking();
      LogOff();
    }

    /// <summary>
    /// Reports a function's outcome with its code, call id and result byte. The payload is attached
    /// only when the result is OK.
    /// </summary>
    public void OnFunctionReturn(object obj, FunctionResultEventArgs args)
    {
      PelredexMessage command = new PelredexMessage(PelredexCode.KCmdFunc, _clientId, _connectionId);

      command.Down(PelredexCode.KCmdFuncResult);

      command.Add16((ushort)args.Function.FunctionCode);

      command.Add16(args.Function.CallId);
      command.Add8((byte)(args.FunctionResult));

      if (args.FunctionResult == PelredexFunctionResult.OK)
      {
        command.AddData(args.Data);
      }
      _networkDispatcher.SendData(command.FinalizeMessage());
    }

    /// <summary>
    /// Requests picture blocks. The picture id is sent as 24 bits, and the block origin and size
    /// are each cut to one byte, so a width of 300 is sent as 44.
    /// </summary>
    public void OnBlockRequest(object sender, BlockEventArgs args)
    {
      PelredexMessage command = new PelredexMessage(PelredexCode.KCmdPic, _clientId, _connectionId);
      command.Add24(args.PicId);
      command.Add8(args.ZoomFactor);
      command.Add8(args.BufferBaseX);
      command.Add8(args.BufferBaseY);

      command.Down(PelredexCode.KCmdBlocksReq);
      command.Add8((byte)(args.BlockOrigin.X));
      command.Add8((byte)(args.BlockOrigin.Y));
      command.Add8((byte)(args.BlockSize.Width));
      command.Add8((byte)(args.BlockSize.Height));

      _networkDispatcher.SendData(command.FinalizeMessage());
    }

    /// <summary>
    /// Asks the server for a new zoom factor. The current zoom and buffer base identify the current
    /// view, and session data is attached so the redrawn picture can restore control values.
    /// </summary>
    public void OnChangeZoom(ChangeZoomEventArgs args)
    {
      PelredexMessage command = new PelredexMessage(PelredexCode.KCmdPic, _clientId, _connectionId);

      command.Add24(args.PicId);
      command.Add8(args.ZoomFactor);
      command.Add8(args.BufferBaseX);
      command.Add8(args.BufferBaseY);
      command.Down(PelredexCode.KCmdChangeZoomF);
      command.Add8(args.NewZoom);
      command.StartNewSection(PelredexCode.KCmdSessionData);
      command.AddData(GetSessionData());

      _networkDispatcher.SendData(command.FinalizeMessage());
    }

    public void OnImageRequest(IEnumerable<uint> images, ushort count)
    {
    }

    /// <summary>
    /// Tells the server which image ids were dropped from the client cache: the count first, then
    /// each id as 32 bits.
    /// </summary>
    public void OnImageRemove(IEnumerable<uint> images, ushort count)
    {
      PelredexMessage command = new PelredexMessage(PelredexCode.KCmdEvent, _clientId, _connectionId);
      command.Down(PelredexCode.KCmdClientCacheEvent);
      command.Add16(count);
      foreach (var id in images)
      {
        command.Add32(id);
      }

      _networkDispatcher.SendData(command.FinalizeMessage());
    }

    /// <summary>
    /// Swaps the window's width and height and lays it out again. When connected, it reports the
    /// new actual size to the server together with the current control data.
    /// </summary>
    public void Rotate()
    {
      double tempWidth = _clientWindow.ScreenHeight;
      _clientWindow.ScreenHeight = _clientWindow.ScreenWidth;
      _clientWindow.ScreenWidth = tempWidth;
      _clientWindow.UpdateLayout();
      if (_networkDispatcher.IsConnected)
      {
        // if we are connected then force layout update
        if (UIMode == PelredexUIMode.NativeBasic && _currentScreen != null)
        {
          // Control values are captured before the redraw and applied after the dictionary is
          // rebuilt, because redrawing creates new controls and the old values would be lost.
          var sessionData = GetControlData();
          _screenControl = _currentScreen.DrawControl();
          if (_screenControl != null)
          {
            _clientWindow.UpdateWithNewElement(_screenControl);
          }
          _currentDictionary.Clear();
          _currentScreen.MakeObjectDictionary(_currentDictionary);
          ProcessSessionData(sessionData);
        }

        var data = GetControlData();
        PelredexMessage command = new PelredexMessage(PelredexCode.KCmdEvent, _clientId, _connectionId);
        command.Down(PelredexCode.KCmdScreenResizeEvent);
        command.Add16((ushort)_clientWindow.ActualScreenWidth);
        command.Add16((ushort)_clientWindow.ActualScreenHeight);
        if (data.Count > 2)
        {
          command.Add16(2);
          command.Add16(GetFocusedControlID());
          command.StartNewSection(PelredexCode.KCmdControlData);
          command.AddData(data);
        }
        else
        {
          command.Add16(0);
        }

        _networkDispatcher.SendData(command.FinalizeMessage());
      }
    }

    /// <summary>
    /// Only the first sub-command is treated as a function. Positioning goes to the location
    /// tracker and barcodes open the barcode reader; other codes are ignored, but the state still
    /// becomes Running.
    /// </summary>
    public void ProcessFunctionData(PelredexCommand command)
    {
      var enumerator = command.GetEnumerator();
      if (enumerator.MoveNext())
      {
        PelredexFunction function = (PelredexFunction)(object)enumerator.Current;
        switch (function.FunctionCode)
        {
          case PelredexFunctionCode.Positioning:
            ProcessPositioningFunction((PelredexFunctionPositioning)function);
            break;

          case PelredexFunctionCode.Barcodes:
            _clientWindow.ShowBarcodeReader((PelredexFunctionBarcode)function);
            break;
        }
        _clientWindow.ClientState = ClientState.Running;
      }
    }

    public void ProcessPositioningFunction(PelredexFunctionPositioning function)
    {
      _locationTracker.ProcessFunction(function);
    }

    /// <summary>
    /// Sub-commands of a NativeBasic picture are read first and acted on afterwards: the new screen
    /// is drawn and its dictionary built, and only then is session data applied, so values land on
    /// the new controls.
    /// </summary>
    public void ProcessNBCommand(PelredexCommand command)
    {
      RawData data = null;
      if (command.Code != PelredexCode.KCmdPic)
      {
        return;
      }
      PelredexNBScreen screen = null;
      foreach (PelredexCommand cmd in command)
      {
        switch (cmd.Code)
        {
          case PelredexCode.KCmdScreen:
            // If this client just sent its own values, the flag is cleared and nothing is
            // captured. Otherwise the current values are captured so they survive the redraw,
            // unless session data was already taken from the message.
            if (_commandSent)
            {
              _commandSent = false;
            } // data were not changed on client
            else if (data == null)
            {
              data = GetSessionData();
            }
            screen = (PelredexNBScreen)cmd;
            break;

          case PelredexCode.KCmdSessionData:
            // Session data from the server replaces any locally captured values, whether the
            // screen came before or after it.
            data = (RawData)cmd.GetFieldByName("Session data");
            break;

          case PelredexCode.KCmdImages:
            var images = cmd as PelredexImages;
            _images.Clear();
            foreach (PelredexImageDescr image in images.Images)
            {
              _images[image.ImageId] = image;
            }

            // Cacheable images are added to the persistent cache. Any ids the cache drops are
            // reported to the server.
            var removedImages = _imageCache.AddObjects(images.CacheableImages, _parser.RequestedImages);
            if (removedImages != null && removedImages.Count > 0)
            {
              OnImageRemove(removedImages, (ushort)removedImages.Count);
            }

            break;
        }
      }
      
      if (screen != null)
      {
        // Pending callbacks are cleared before drawing, so the count checked afterwards holds only
        // requests registered while this screen was built.
        _imageRequests.Clear();
        foreach (PelredexNBObject control in _currentDictionary.Values)
        {
          // Old controls are flagged as being removed before the dictionary that references them
          // is cleared.
          control.Removing = true;
        }

        _currentScreen = screen;
        _screenControl = _currentScreen.DrawControl();
        if (_screenControl != null)
        {
          _clientWindow.UpdateWithNewElement(_screenControl);
        }
        _currentDictionary.Clear();
        _currentScreen.MakeObjectDictionary(_currentDictionary);
        _clientWindow.HasKeyboard = _currentScreen.HasVirtualKeyboard;
        if (_imageRequests.Count != 0)
        {
          OnImageRequest(_imageRequests.Keys, (ushort)_imageRequests.Count);
        }
      }
      else
      {
        // Without a new screen, each waiting callback is run with its descriptor when one is
        // available, trying the cache before _images; callbacks stay registered.
        foreach (uint key in _imageRequests.Keys)
        {
          if (_imageCache.Contains(key))
          {
            _imageRequests[key](_imageCache[key]);
          }
          else if (_images.ContainsKey(key))
          {
            _imageRequests[key](_images[key]);
          }
        }
      }

      if (data != null)
      {
        ProcessSessionData(data);
      }
    }

    /// <summary>
    /// Merges image data, prepares session data, then either adopts the picture as new or applies
    /// it as an update to the current one. It redraws at the actual screen size and restores
    /// control values through the rebuilt dictionary.
    /// </summary>
    public void ProcessBasicCommand(PelredexBPicDescriptor pic)
    {
      RawData sessionData = null;

      if (pic.ImageCache != null)
      {
        _images.Clear();
        foreach (PelredexImageDescr id in pic.ImageCache.Images)
        {
          _images[id.ImageId] = id;
        }

        var removedImages = _imageCache.AddObjects(pic.ImageCache.CacheableImages, _parser.RequestedImages);
        if (removedImages != null && removedImages.Count > 0)
        {
          OnImageRemove(removedImages, (ushort)removedImages.Count);
        }
      }

      // With no command just sent, the current values are captured; the 7-byte picture header
      // written by GetSessionData is removed, leaving the count and control entries.
      if (_commandSent)
      {
        _commandSent = false;
      }
      else if (sessionData == null)
      {
        sessionData = GetSessionData();
        // remove coordinates, focused control and control mode from current data
        if (_currentPic != null)
        {
          sessionData = sessionData.GetSubdata(7u, sessionData.Count - 7u);
        }
      }

      if (pic.IsNew)
      {
        foreach (PelredexNBObject control in _currentDictionary.Values)
        {
          control.Removing = true;
        }

        // Server session data begins with the same 7-byte header: the focused control id is read
        // little-endian from bytes 4 and 5, so 0x03 0x00 gives 3, and byte 6 equal to 1 means
        // control mode.
        foreach (PelredexCommand cmd in pic)
        {
          if (cmd.Code == PelredexCode.KCmdSessionData)
          {
            RawData data = (RawData)cmd.GetFieldByName("Session data");
            sessionData = data.GetSubdata(7u, data.Count - 7u);
            pic.FocusedControlID = (ushort)(data[4] + (data[5] << 8));
            pic.ControlMode = (data[6] == 1);
          }
        }

        _currentPic = pic;
      }
      else
      {
        // if empty command came don't do anything
        if (_currentPic == null)
        {
          return;
        }
        // Update commands merge into the picture already shown, and the rest of the method then
        // works on _currentPic rather than on the incoming descriptor.
        _currentPic.UpdateWithPicDescriptor(pic);
      }

      _screenControl = _currentPic.Draw(new Pelredex.GraphicsModel.PelredexSize(_clientWindow.ActualScreenWidth, _clientWindow.ActualScreenHeight));
      _clientWindow.UpdateWithNewElement(_screenControl);
      _currentDictionary.Clear();
      _currentPic.MakeObjectDictionary(_currentDictionary);

      if (sessionData != null)
      {
        ProcessSessionData(sessionData);
      }
    }

    /// <summary>
    /// Reads a 16-bit little-endian entry count, then per entry a control id and a value in a
    /// layout chosen by the control's type. Bytes 0x05 0x01 give 261, because each pair is read low
    /// byte first.
    /// </summary>
    private void ProcessSessionData(RawData data)
    {
      int num = data[0] + (data[1] << 8);
      uint pos = 2;
      try
      {
        while (num > 0)
        {
          ushort controlId = (ushort)(data[pos++] + (data[pos++] << 8));
          PelredexNBObject obj = _currentDictionary[controlId];
          switch (obj.Code)
          {
            case PelredexCode.KCmdTextField:
              // Text is a 16-bit character count followed by twice that many bytes, so a count of
              // 4 consumes 8 bytes after the length.
              uint keySize = (uint)(data[pos++] + (data[pos++] << 8));
              string text = data.GetString(pos, keySize * 2);
              pos += keySize * 2;
              ((PelredexNBTextField)obj).setText(text);
              break;

            case PelredexCode.KCmdList:
              ushort position = (ushort)(data[pos++] + (data[pos++] << 8));
              ((PelredexNBList)obj).SetPosition(position);
              break;

            case PelredexCode.KCmdDropBox:
              position = (ushort)(data[pos++] + (data[pos++] << 8));
              ((PelredexNBDropBox)obj).SetPosition(position);
              break;

            case PelredexCode.KCmdCheckBox:
              // A checkbox value is one byte, where 1 means checked and any other value means
              // unchecked.
              bool isChecked = data[pos++] == 1;
              ((PelredexNBCheckBox)obj).SetChecked(isChecked);
              break;
          }
          // Other control types take no bytes beyond their id.
          num--;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Builds a 16-bit entry count followed by each control's own data. The buffer starts at 32
    /// bytes and grows in 32-byte steps until the next entry fits: entries of 20 and 15 bytes take
    /// pos from 2 to 22, then grow it to 64 and end at 37.
    /// </summary>
    public RawData GetControlData()
    {
      uint pos = 2;
      byte[] dataArray = new byte[32];
      ushort count = 0;
      foreach (PelredexNBObject control in _currentDictionary.Values)
      {
        if (control.HasControlData())
        {
          byte[] temp = control.GetControlData();
          while (temp.Length + pos > dataArray.Length)
          {
            byte[] newArray = new byte[dataArray.Length + 32];
            Array.Copy(dataArray, 0, newArray, 0, pos);
            dataArray = newArray;
          }
          Array.Copy(temp, 0, dataArray, pos, temp.Length);
          pos += (uint)temp.Length;
          count += 1;
        }
      }
      dataArray[0] = (byte)(count);
      dataArray[1] = (byte)(count >> 8);
      return new RawData(dataArray, 0, pos);
    }

    /// <summary>
    /// NativeBasic mode always reports 0xFFFF. Other modes need a current picture.
    /// </summary>
    public ushort GetFocusedControlID()
    {
      if (_uiMode == PelredexUIMode.NativeBasic)
      {
        return 0xFFFF;
      }

      return _currentPic.FocusedControlID;
    }

    /// <summary>
    /// Same layout as GetControlData, but in Basic mode with a picture it is preceded by 7 bytes:
    /// X, Y and the focused id as 16-bit little-endian values, then a control-mode byte. The count
    /// then sits at bytes 7 and 8, and entries start at 9.
    /// </summary>
    public RawData GetSessionData()
    {
      uint pos = 2;
      uint startIndex = 0;
      byte[] dataArray = new byte[32];
      ushort count = 0;

      if (_uiMode == PelredexUIMode.Basic && _currentPic != null)
      {
        dataArray[0] = (byte)(_currentPic.PositonX);
        dataArray[1] = (byte)(_currentPic.PositonX >> 8);
        dataArray[2] = (byte)(_currentPic.PositonY);
        dataArray[3] = (byte)(_currentPic.PositonY >> 8);
        dataArray[4] = (byte)(_currentPic.FocusedControlID);
        dataArray[5] = (byte)(_currentPic.FocusedControlID >> 8);
        dataArray[6] = _currentPic.ControlMode ? (byte)1 : (byte)0;
        pos = 9;
        startIndex = 7;
      }

      foreach (PelredexNBObject control in _currentDictionary.Values)
      {
        if (control.HasControlData())
        {
          byte[] temp = control.GetControlData();
          while (temp.Length + pos > dataArray.Length)
          {
            byte[] newArray = new byte[dataArray.Length + 32];
            Array.Copy(dataArray, 0, newArray, 0, pos);
            dataArray = newArray;
          }
          Array.Copy(temp, 0, dataArray, pos, temp.Length);
          pos += (uint)temp.Length;
          count += 1;
        }
      }

      dataArray[startIndex] = (byte)(count);
      dataArray[startIndex + 1] = (byte)(count >> 8);
      return new RawData(dataArray, 0, pos);
    }

    /// <summary>
    /// Forwarded only in Basic mode, where _currentPic must be set.
    /// </summary>
    public void OnControlGotMouseCapture(object sender, PelredexControlEventArgs args)
    {
      if (_uiMode == PelredexUIMode.Basic)
      {
        _currentPic.OnControlGotMouseCapture(sender, args);
      }
    }

    /// <summary>
    /// Looks in the persistent cache first, then in the latest image list, and returns null when
    /// neither holds the id.
    /// </summary>
    public PelredexImageDescr? GetImage(uint imageId)
    {
      if (_imageCache.Contains(imageId))
      {
        return _imageCache[imageId];
      }
      else if (_images.ContainsKey(imageId))
      {
        return _images[imageId];
      }
      return null;
    }

    public void RegisterCallbackOnImage(uint imageId, Action<PelredexImageDescr> callback)
    {
      // Several callbacks for one id are combined into a single delegate, so each of them runs
      // when the image becomes available.
      if (_imageRequests.ContainsKey(imageId))
      {
        _imageRequests[imageId] += callback;
      }
      else
      {
        _imageRequests[imageId] = callback;
      }
    }
  }
}
