// Stand-in for the phone emulator (010 ObdeNix, a WPF program that cannot run here). It plays the
// emulator's part for ConsoleServer: it serves the pipe "PelredexEmulatorPipe" (writes its process
// id, reads one command line) and, on "-connect <app id>", logs in to the server named by
// "-server ip[:port[:certificate]]" with the login frame of the emulator's ClientDispatcher and
// prints the sections that come back. It ends when its standard input ends.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ObdeNix;
using ObdeNix.Data;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Pelredex.Tests")]

namespace EmulatorStandIn
{
  class Program
  {
    private static string _server = "127.0.0.1";
    private static int _port = 5454;
    private static uint _certificateId = 1;
    private static uint _clientId = (uint)new Random().Next();
    private static NetworkStream _stream;

    static void Main(string[] args)
    {
      ProcessArgs(args);
      while (Console.In.ReadLine() != null)
      {
      }
    }

    private static void ProcessArgs(string[] args)
    {
      for (int i = 0; i + 1 < args.Length; i++)
      {
        switch (args[i].ToLowerInvariant())
        {
          case "-server":
            string[] parts = args[++i].Split(':');
            _server = parts[0];
            if (parts.Length > 1)
              _port = int.Parse(parts[1]);
            if (parts.Length > 2)
              _certificateId = uint.Parse(parts[2]);
            AcceptPipeCommand();
            break;

          case "-connect":
            uint appId;
            uint.TryParse(args[++i], out appId);
            Connect(appId);
            break;
        }
      }
    }

    /// <summary>
    /// Serves the pipe as the emulator does: its process id, then one line of arguments.
    /// </summary>
    private static async void AcceptPipeCommand()
    {
      using (var pipe = new NamedPipeServerStream("PelredexEmulatorPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
      {
        await Task.Factory.FromAsync(pipe.BeginWaitForConnection, pipe.EndWaitForConnection, null);
        var writer = new StreamWriter(pipe);
        await writer.WriteLineAsync(Process.GetCurrentProcess().Id.ToString());
        await writer.FlushAsync();
        string line = await new StreamReader(pipe).ReadLineAsync();
        Console.WriteLine("Pipe command: " + line);
        ProcessArgs(line.Trim().Split(' '));
      }
    }

    private static void Connect(uint appId)
    {
      var client = new TcpClient(_server, _port);
      _stream = client.GetStream();
      Login(appId);
      Receive();
    }

    /// <summary>
    /// The login frame of ClientDispatcher.Login for a 320x480 NativeBasic client.
    /// </summary>
    private static void Login(uint appId)
    {
      var message = new PelredexMessage(PelredexCode.KCmdLogin);
      message.Add32(_clientId);
      message.Add32(appId);
      message.Down(PelredexCode.KCmdLoginReq);
      if (_certificateId != 0)
      {
        message.Add32(_certificateId);
        message.Add32(0);
      }
      message.StartNewSection(PelredexCode.KCmdDirectoryVersion);
      message.Add32(0);
      message.StartNewSection(PelredexCode.KCmdClientInfo);
      message.Add16(320);
      message.Add16(480);
      message.Add8((byte)PelredexUIMode.NativeBasic);
      message.Add8((byte)PelredexUIColorScheme.Dark);
      message.Add8((byte)PhoneType.Emulator);
      message.Add16((ushort)CultureInfo.CurrentCulture.LCID);
      message.Add16((ushort)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes);
      message.FinalizeMessage().writeToStream(_stream);
      Console.WriteLine("Login: client " + _clientId + ", certificate " + _certificateId + ", app " + appId);
    }

    private static async void Receive()
    {
      var data = new List<byte>();
      var buffer = new byte[65536];
      try
      {
        while (true)
        {
          int received = await _stream.ReadAsync(buffer, 0, buffer.Length);
          if (received <= 0)
            break;
          for (int i = 0; i < received; i++)
            data.Add(buffer[i]);
          while (data.Count >= 4 && data.Count >= Length(data, 0))
          {
            int length = Length(data, 0);
            byte[] frame = data.GetRange(0, length).ToArray();
            data.RemoveRange(0, length);
            PrintFrame(frame);
          }
        }
      }
      catch (Exception e)
      {
        Console.WriteLine("Connection error: " + e.Message);
      }
      Console.WriteLine("Disconnected");
    }

    private static int Length(IList<byte> data, int offset)
    {
      return data[offset] | data[offset + 1] << 8 | data[offset + 2] << 16;
    }

    /// <summary>
    /// Prints the frame's code and ids and its sections; a login reply with its result and
    /// directory. When the login was refused for its app id, logs in again to the first app of
    /// the directory.
    /// </summary>
    private static void PrintFrame(byte[] frame)
    {
      var code = (PelredexCode)frame[3];
      if (frame.Length < 12)
      {
        Console.WriteLine(code + " " + BitConverter.ToString(frame, 4));
        return;
      }
      Console.WriteLine(code + ": client " + BitConverter.ToUInt32(frame, 4) + ", connection " + BitConverter.ToUInt32(frame, 8));
      int offset = code == PelredexCode.KCmdPic ? 18 : 12;
      byte result = 0;
      var apps = new List<ushort>();
      while (offset + 4 <= frame.Length)
      {
        int length = Length(frame, offset);
        if (length < 4)
          break;
        var section = (PelredexCode)frame[offset + 3];
        var text = new StringBuilder("  " + section + " (" + length + " bytes)");
        if (code == PelredexCode.KCmdLogin && section == PelredexCode.KCmdLoginResponse)
        {
          result = frame[offset + 4];
          text.Append(": " + (result == 0 ? "Success" : "error " + result));
        }
        else if (code == PelredexCode.KCmdLogin && section == PelredexCode.KCmdDirectory)
        {
          int pointer = offset + 8;
          int count = BitConverter.ToUInt16(frame, pointer);
          pointer += 2;
          for (int i = 0; i < count; i++)
          {
            ushort id = BitConverter.ToUInt16(frame, pointer);
            int size = BitConverter.ToUInt16(frame, pointer + 6) * 2;
            text.Append("\n    app " + id + ": " + Encoding.Unicode.GetString(frame, pointer + 8, size));
            apps.Add(id);
            pointer += 8 + size;
          }
        }
        else if (section != PelredexCode.KCmdImages)
        {
          foreach (string value in Strings(frame, offset + 4, offset + length))
            text.Append("\n    \"" + value + "\"");
        }
        Console.WriteLine(text);
        offset += length;
      }
      if (code == PelredexCode.KCmdLogin && result != 0 && apps.Count > 0)
        Login(apps[0]);
    }

    /// <summary>
    /// The texts a section carries: the runs that read as a 16-bit count followed by that many
    /// printable UTF-16 characters.
    /// </summary>
    private static IEnumerable<string> Strings(byte[] frame, int offset, int end)
    {
      for (int i = offset; i + 2 <= end; i++)
      {
        int count = BitConverter.ToUInt16(frame, i);
        if (count < 2 || i + 2 + count * 2 > end)
          continue;
        string value = Encoding.Unicode.GetString(frame, i + 2, count * 2);
        bool printable = true;
        foreach (char c in value)
          printable &= !char.IsControl(c) && c < 0x2000;
        if (printable)
        {
          yield return value;
          i += 1 + count * 2;
        }
      }
    }
  }
}
