/*
 * Holds the client's id and display mode. Construction creates a PelredexEmulator folder under the
 * user's application data if it is missing and builds the save path inside it. Setting UIMode also
 * passes the mode to the parser.
 */
using System;
using System.Windows;
using ObdeNix.PelredexFunctions;
using System.IO;
using ObdeNix.Data;

namespace ObdeNix
{
  class ClientEngine
  {
    private const String pelredexSaveName = "save.pelredex";
    private const String pelredexFolderName = "PelredexEmulator";
    private MainWindow _mainForm;
    private uint _clientId;
    public PelredexUIMode UIMode { 
      get {return _uiMode;}
      set { _uiMode = value;
        _parser.UIMode = _uiMode;
      }
    }
    public uint ClientID { get { return _clientId; } }
    private PelredexParser _parser = new PelredexParser();
    private string pelredexSavePath;
    private PelredexUIMode _uiMode;

    public ClientEngine(MainWindow form) {
      string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), pelredexFolderName);
      if (!Directory.Exists(folder))
        Directory.CreateDirectory(folder);

      pelredexSavePath = System.IO.Path.Combine(folder, pelredexSaveName);
      _mainForm = form;
    }

    public void GenerateNewClientId()
    {
      // Next returns 0 to Int32.MaxValue - 1, so the id fits in 31 bits, and 0 becomes
      // UInt32.MaxValue so the id is never zero.
      _clientId = (uint)new Random().Next();
      if (_clientId == 0) _clientId = UInt32.MaxValue;
    }

    private UInt32 GetClientId() {
      if (_uiMode == PelredexUIMode.NativeBasic) return _clientId;
      else return _clientId + 1;
    }

    private void OnExit(object obj, EventArgs args) {
    }
  }
}
