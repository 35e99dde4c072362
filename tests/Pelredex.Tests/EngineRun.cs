using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ObdeNix;
using ObdeNix.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelredex.Tests
{
    /// <summary>
    /// The engine as its users start it: ConsoleServer.exe on a fresh main directory, with the
    /// emulator stand-in, in a child process. Its output is collected line by line.
    /// </summary>
    internal sealed class EngineRun : IDisposable
    {
        internal static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();
        private readonly TcpListener _lock = Lock();

        internal string MainDir { get; }

        /// <summary>
        /// The host's folder holds the host and the engine alone, as the engine's own bin folder
        /// does: the apps and services find what they use in App and Library.
        /// </summary>
        private string HostDir => MainDir + "-bin";

        /// <summary>
        /// A host other than ConsoleServer is started with its arguments, where {0} stands for the
        /// main directory. The main directory of a stopped run starts the engine again as it was left.
        /// </summary>
        internal EngineRun(string sandbox, string[] appDlls, string[] libraryDlls = null, string host = null, string hostArguments = "\"{0}\"", string mainDir = null)
        {
            MainDir = mainDir ?? Path.Combine(Path.GetTempPath(), "pelredex-" + Guid.NewGuid().ToString("N"));
            if (mainDir == null)
            {
                Deploy(Path.Combine(MainDir, sandbox, "App"), appDlls);
                Deploy(Path.Combine(MainDir, "Library"), libraryDlls ?? new string[0]);
                Deploy(HostDir, new[] { host ?? "ConsoleServer.exe", "EmulatorStandIn.exe", "ServerCore.dll", "Newtonsoft.Json.dll",
                    "Microsoft.WindowsAzure.Storage.dll", "Microsoft.Azure.KeyVault.Core.dll" });
            }

            string arguments = host != null ? Quote(Path.Combine(HostDir, host)) + " " + string.Format(hostArguments, MainDir)
                : Quote(Path.Combine(HostDir, "ConsoleServer.exe")) + " " + Quote(MainDir) + " " + Quote(Path.Combine(HostDir, "EmulatorStandIn.exe")) + " " + Quote(sandbox);
            var info = new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = MainDir
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            _process = new Process { StartInfo = info };
            _process.OutputDataReceived += (s, e) => Add(e.Data);
            _process.ErrorDataReceived += (s, e) => Add(e.Data);
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>
        /// The engine's ports and pipe are the machine's: one run at a time, also across test
        /// processes, holds this loopback port.
        /// </summary>
        private static TcpListener Lock()
        {
            var end = DateTime.Now.AddMinutes(10);
            while (true)
            {
                try
                {
                    var listener = new TcpListener(System.Net.IPAddress.Loopback, 5460);
                    listener.Start();
                    return listener;
                }
                catch (SocketException) when (DateTime.Now < end)
                {
                    Thread.Sleep(500);
                }
            }
        }

        private static void Deploy(string folder, string[] dlls)
        {
            Directory.CreateDirectory(folder);
            foreach (var dll in dlls)
                File.Copy(Path.Combine(BinDir, dll), Path.Combine(folder, dll));
        }

        private static string Quote(string s) => "\"" + s + "\"";

        private void Add(string line)
        {
            if (line == null)
                return;
            lock (_lines)
            {
                _lines.Add(line);
                System.Threading.Monitor.PulseAll(_lines);
            }
        }

        internal string Output
        {
            get { lock (_lines) return string.Join("\n", _lines); }
        }

        /// <summary>
        /// The id the sandbox gave an app, from its registration in the log.
        /// </summary>
        internal uint AppId(string name)
        {
            string line = Output.Split('\n').First(l => l.Contains("\"" + name + "\" registered: "));
            return uint.Parse(line.Substring(line.LastIndexOf(' ') + 1));
        }

        /// <summary>
        /// The text a test app traced after the tag; fails the test when no line holds the tag.
        /// </summary>
        internal string Traced(string tag)
        {
            string output = Output;
            string line = output.Split('\n').FirstOrDefault(l => l.Contains(tag));
            Assert.True(line != null, "No \"" + tag + "\" in the output:\n" + output);
            return line.Substring(line.IndexOf(tag) + tag.Length);
        }

        /// <summary>
        /// Waits until a line of the output contains text; fails the test when none does in time.
        /// </summary>
        internal void WaitFor(string text, int seconds = 60)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            lock (_lines)
            {
                while (!_lines.Any(l => l.Contains(text)))
                {
                    if (DateTime.Now > end)
                        Assert.Fail("No \"" + text + "\" in the output:\n" + string.Join("\n", _lines));
                    System.Threading.Monitor.Wait(_lines, 500);
                }
            }
        }

        internal void Input(params string[] lines)
        {
            foreach (var line in lines)
                _process.StandardInput.WriteLine(line);
        }

        /// <summary>
        /// Ends the stand-in's input, so the stand-in exits and the engine ends with it, and lets
        /// the next run have the machine's ports.
        /// </summary>
        internal int Stop(int seconds = 60)
        {
            if (!_process.HasExited)
            {
                _process.StandardInput.Close();
                if (!_process.WaitForExit(seconds * 1000))
                    _process.Kill();
            }
            _process.WaitForExit();
            _lock.Stop();
            return _process.ExitCode;
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(MainDir, true); Directory.Delete(HostDir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// A client on the engine's client port that speaks the emulator's frames.
    /// </summary>
    internal class TestClient : IDisposable
    {
        private static readonly Random _random = new Random();
        private readonly TcpClient _client = new TcpClient("127.0.0.1", 5454);
        private readonly List<byte> _data = new List<byte>();

        internal TestClient(uint clientId = 0)
        {
            ClientId = clientId != 0 ? clientId : (uint)_random.Next();
        }

        internal uint ClientId { get; }

        /// <summary>
        /// The first screen the client was sent, where a test keeps it.
        /// </summary>
        internal byte[] Menu;

        internal void Send(PelredexMessage message) => message.FinalizeMessage().writeToStream(_client.GetStream());

        /// <summary>
        /// The login frame of the emulator's ClientDispatcher for a 320x480 client.
        /// </summary>
        internal void Login(uint certificate, uint appId, PelredexUIMode mode = PelredexUIMode.NativeBasic)
        {
            var message = new PelredexMessage(PelredexCode.KCmdLogin);
            message.Add32(ClientId);
            message.Add32(appId);
            message.Down(PelredexCode.KCmdLoginReq);
            message.Add32(certificate);
            message.Add32(0);
            message.StartNewSection(PelredexCode.KCmdDirectoryVersion);
            message.Add32(0);
            message.StartNewSection(PelredexCode.KCmdClientInfo);
            message.Add16(320);
            message.Add16(480);
            message.Add8((byte)mode);
            message.Add8(0);
            message.Add8((byte)PhoneType.Emulator);
            message.Add16(1033);
            message.Add16(0);
            Send(message);
        }

        internal PelredexMessage Event(PelredexCode code, params ushort[] values)
        {
            var message = new PelredexMessage(PelredexCode.KCmdEvent, ClientId, 0);
            message.Down(code);
            foreach (var value in values)
                message.Add16(value);
            return message;
        }

        internal PelredexMessage Key(char key)
        {
            var message = new PelredexMessage(PelredexCode.KCmdEvent, ClientId, 0);
            message.Down(PelredexCode.KCmdKeyEvent);
            message.Add8((byte)key);
            message.Add16(key);
            message.Add16(0);
            return message;
        }

        internal PelredexMessage Session(PelredexCode code)
        {
            var message = new PelredexMessage(PelredexCode.KCmdLogin, ClientId, 0);
            message.Down(code);
            return message;
        }

        internal PelredexMessage Switch(uint appId)
        {
            var message = Session(PelredexCode.KCmdSwitchChannel);
            message.Add32(appId);
            message.StartNewSection(PelredexCode.KCmdSessionData);
            message.Add16(0);
            return message;
        }

        internal PelredexMessage FunctionResult(PelredexFunctionCode function, ushort callId)
        {
            var message = new PelredexMessage(PelredexCode.KCmdFunc, ClientId, 0);
            message.Down(PelredexCode.KCmdFuncResult);
            message.Add16((ushort)function);
            message.Add16(callId);
            message.Add8((byte)PelredexFunctionResult.OK);
            return message;
        }

        /// <summary>
        /// The next frame of a kind; the ones before it are passed over.
        /// </summary>
        internal byte[] Frame(PelredexCode code)
        {
            var frame = Read();
            while (frame[3] != (byte)code)
                frame = Read();
            return frame;
        }

        /// <summary>
        /// Presses the nth control of a kind on a screen and gives the frame that answers.
        /// </summary>
        internal byte[] Press(byte[] screen, PelredexCode control, int nth)
        {
            Send(Event(PelredexCode.KCmdControlEvent, 1, (ushort)ControlId(screen, control, nth)));
            return Read();
        }

        /// <summary>
        /// The id of the nth control of a kind on a NativeBasic screen: the first field of its section.
        /// </summary>
        internal static int ControlId(byte[] screen, PelredexCode control, int nth = 0)
        {
            for (int p = 18; p + 6 <= screen.Length; p++)
            {
                int length = Length(screen, p);
                if (screen[p + 3] == (byte)control && length >= 6 && p + length <= screen.Length && nth-- == 0)
                    return BitConverter.ToUInt16(screen, p + 4);
            }
            return 0;
        }

        /// <summary>
        /// The next whole frame the engine sends.
        /// </summary>
        internal byte[] Read(int seconds = 30)
        {
            var stream = _client.GetStream();
            _client.ReceiveTimeout = seconds * 1000;
            var buffer = new byte[65536];
            while (_data.Count < 4 || _data.Count < Length(_data.ToArray(), 0))
            {
                int received = stream.Read(buffer, 0, buffer.Length);
                if (received <= 0)
                    throw new IOException("Connection closed");
                _data.AddRange(buffer.Take(received));
            }
            int length = Length(_data.ToArray(), 0);
            var frame = _data.GetRange(0, length).ToArray();
            _data.RemoveRange(0, length);
            return frame;
        }

        internal static int Length(byte[] data, int offset) => data[offset] | data[offset + 1] << 8 | data[offset + 2] << 16;

        /// <summary>
        /// The sections of a frame from offset on: code and the bytes of each, header included.
        /// </summary>
        internal static List<KeyValuePair<PelredexCode, byte[]>> Sections(byte[] frame, int offset = 12)
        {
            var sections = new List<KeyValuePair<PelredexCode, byte[]>>();
            while (offset + 4 <= frame.Length)
            {
                int length = Length(frame, offset);
                sections.Add(new KeyValuePair<PelredexCode, byte[]>((PelredexCode)frame[offset + 3], frame.Skip(offset).Take(length).ToArray()));
                offset += length;
            }
            return sections;
        }

        /// <summary>
        /// Whether the bytes hold the text as the engine writes strings, in UTF-16.
        /// </summary>
        internal static bool HasText(byte[] data, string text) => IndexOf(data, Encoding.Unicode.GetBytes(text)) >= 0;

        /// <summary>
        /// Where the bytes first stand in the data, or -1.
        /// </summary>
        internal static int IndexOf(byte[] data, byte[] bytes)
        {
            for (int i = 0; i + bytes.Length <= data.Length; i++)
                if (bytes.SequenceEqual(data.Skip(i).Take(bytes.Length)))
                    return i;
            return -1;
        }

        public void Dispose() => _client.Close();
    }
}
