/*
 * Tests the emulator's network classes against the engine without a window. Frames are built with
 * the engine's internal binary message through reflection, then fed to the emulator's parser, push
 * server or network dispatcher. Call finds an internal method by name and argument count. Bytes
 * finalizes a message and trims its buffer to the command size, so every frame a test builds ends
 * with a call to Bytes. The Emulator helper keeps one connection open, parses what arrives and
 * queues only login replies, which NextLogin waits for.
 */
extern alias obdenix;

using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using obdenix::ObdeNix;
using obdenix::ObdeNix.Data;
using obdenix::ObdeNix.PelredexFunctions;
using Pelredex.Graphics;
using Xunit;
using NetworkDispatcher = obdenix::ObdeNix.Client.NetworkDispatcher;

namespace Pelredex.Tests
{
    /// <summary>
    /// The WPF-free classes of the emulator (010 ObdeNix, loaded from ObdeNix.exe) against the engine.
    /// The frames the client parses here are built with the engine's own PelredexBinaryMessage, as
    /// SendNotificationToEmulator and the painter build them; EngineTests sends them from an app.
    /// </summary>
    public class ObdeNixTests
    {
        [Fact]
        public void PushServerDropsACutMessage()
        {
            // The frame holds two 32-bit values and a string. Only its first 14 bytes are sent, so
            // the push server gets a cut message and must raise no PushReceived within the
            // one-second wait.
            var message = EngineMessage();
            Call(message, "Add32", 77u);
            Call(message, "Add32", 3u);
            Call(message, "AddString", "Hello");
            Assert.False(Push(Bytes(message).Take(14).ToArray()).TryTake(out _, 1000));
        }

        [Fact]
        public void RefusedLoginBringsTheDirectoryAndTheNextLoginOnTheConnectionIsTaken()
        {
            // The engine runs with the test app, and the emulator connects only after the run has
            // shown KCmdScreen.
            using (var run = new EngineRun("demo", new[] { "Pelredex.TestApp.dll" }))
            {
                run.WaitFor("KCmdScreen");
                var emulator = new Emulator();
                // App id 0 is refused: the reply carries code 2 and a directory listing the one
                // app, with service id 1.
                emulator.Login(0);
                var refused = emulator.NextLogin();
                Assert.Equal((byte)2, Child(refused, PelredexCode.KCmdLoginResponse).GetFieldByName("Code"));
                var app = Channels(refused).Single();
                Assert.Equal(1, app.ServiceId);
                Assert.Equal("Test App", app.ServiceDescription);

                // The same emulator keeps its client id and connection, so this login for id 1
                // goes over the connection that was just refused, and it must get code 0.
                emulator.Login(1);
                Assert.Equal((byte)0, Child(emulator.NextLogin(), PelredexCode.KCmdLoginResponse).GetFieldByName("Code"));
            }
        }

        [Fact]
        public void ParserJoinsAReplySplitAcrossReads()
        {
            // This is a login reply as the engine builds it: a KCmdLoginRes section with result
            // byte 0, then a KCmdDirectory section with one channel described as "Test App".
            var message = Call(null, "GetInstance", "KCmdLogin", 5u, 0u);
            Call(message, "Down", "KCmdLoginRes");
            Call(message, "Add8", 0);
            Call(message, "StartNewSection", "KCmdDirectory");
            Call(message, "Add32", 0u);
            Call(message, "Add16", 1);
            Call(message, "Add16", 1);
            Call(message, "Add32", 0u);
            Call(message, "AddString", "Test App");
            var reply = Bytes(message);

            // Reads as NetworkDispatcher makes them: a fresh 1024-byte array, the first bytes valid.
            var parser = new PelredexParser();
            // The first 10 bytes are not a whole frame, so ProcessData returns false and must keep
            // them. The second read completes the frame, so it returns true. Each buffer is 1024
            // bytes with zeros after the valid part, so the parser must go by the size argument,
            // not by the array length.
            Assert.False(parser.ProcessData(Read(reply, 0, 10), 10));
            Assert.True(parser.ProcessData(Read(reply, 10, reply.Length - 10), reply.Length - 10));
            Assert.Equal("Test App", Channels(parser.GetCommand()).Single().ServiceDescription);
        }

        [Fact]
        public void ParserReadsTheEnginesBarcodeCall()
        {
            // After the header from FunctionCall, the barcode body is only the 16-bit flags.
            // CallId 7 comes from the header.
            var message = FunctionCall(FuncCodes.KFuncCodeBarcodes, 7);
            Call(message, "Add16", (int)BarcodeTypes.All);
            var function = (PelredexFunctionBarcode)ParseFunction(message);
            Assert.Equal(7, function.CallId);
            Assert.Equal((ushort)BarcodeTypes.All, function.Flags);
        }

        [Fact]
        public void ParserReadsTheEnginesPositioningCall()
        {
            var message = FunctionCall(FuncCodes.KFuncCodePositioning, 8);
            // The positioning body is the op code byte, the mode byte, a 16-bit timeout of 15000
            // and a 16-bit interval of 5. The parser maps op code Enable to subcommand Init.
            Call(message, "Add8", (int)LocationOpCodes.Enable);
            Call(message, "Add8", (int)PositioningMode.BestAvailable);
            Call(message, "Add16", 15000);
            Call(message, "Add16", 5);
            var function = (PelredexFunctionPositioning)ParseFunction(message);
            Assert.Equal(8, function.CallId);
            Assert.Equal(PelredexPositioningSubcode.Init, function.subcommand);
            Assert.Equal(PelredexPositioningMode.BestAvailable, function.mode);
            Assert.Equal(15000, function.timeout);
            Assert.Equal(5, function.interval);
        }

        /// <summary>
        /// Runs the push server and sends the bytes as SendNotificationToEmulator does: one write,
        /// then it waits for the one-byte answer.
        /// </summary>
        private static BlockingCollection<Tuple<int, int, string>> Push(byte[] bytes)
        {
            // PushReceived fills this collection. The caller can then wait on it with TryTake
            // after the server has stopped.
            var pushes = new BlockingCollection<Tuple<int, int, string>>();
            var server = new PushServer();
            // Each push is stored as client id, app id and text, so a test can check all three.
            server.PushReceived += (clientId, appId, text) => pushes.Add(Tuple.Create(clientId, appId, text));
            server.Start();
            try
            {
                // The push server is expected to listen on port 5895 on loopback. The test fails
                // at Connect if it does not.
                using (var client = new TcpClient("127.0.0.1", 5895))
                {
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    // The server answers every message with one byte, even a cut one. Reading that
                    // byte ends the exchange before Stop runs.
                    Assert.Equal(1, client.GetStream().Read(new byte[1], 0, 1));
                }
            }
            finally
            {
                // Stop runs even when the write or an assert fails, so a later test can start its
                // own server.
                server.Stop();
            }
            return pushes;
        }

        /// <summary>
        /// A function call as BasicPainter.StartFuncCall and NewFuncCallSection begin it.
        /// </summary>
        private static object FunctionCall(FuncCodes function, int callId)
        {
            // The enum argument is passed as a member name, which Call parses. Then the
            // KCmdFuncCall section gets the function code and the call id, both 16-bit, in the
            // order the parser reads them.
            var message = Call(null, "GetInstance", "KCmdExternalize", 0u, 1u);
            Call(message, "Down", "KCmdFuncCall");
            Call(message, "Add16", (int)function);
            Call(message, "Add16", callId);
            return message;
        }

        /// <summary>
        /// The function ClientDispatcher.ProcessFunctionData takes from the parsed command.
        /// </summary>
        private static PelredexFunction ParseFunction(object message)
        {
            var bytes = Bytes(message);
            var parser = new PelredexParser();
            // The whole frame arrives in one read, so ProcessData must return true at once. The
            // command it yields has code KCmdFunc, not the KCmdExternalize the frame was started
            // with.
            Assert.True(parser.ProcessData(bytes, bytes.Length));
            var command = parser.GetCommand();
            Assert.Equal(PelredexCode.KCmdFunc, command.Code);
            return (PelredexFunction)Child(command, PelredexCode.KCmdFuncCall);
        }

        private static byte[] Read(byte[] bytes, int offset, int count)
        {
            // This copies count bytes to the start of a fresh 1024-byte buffer, with zeros after
            // them. A count over 1024 makes Array.Copy throw.
            var buffer = new byte[1024];
            Array.Copy(bytes, offset, buffer, 0, count);
            return buffer;
        }

        private static PelredexCommand Child(PelredexCommand command, PelredexCode code)
        {
            // Returns the first child with the code, or null if there is none. A caller that goes
            // on to GetFieldByName then throws NullReferenceException when the section is missing.
            foreach (PelredexCommand child in command)
                if (child.Code == code)
                    return child;
            return null;
        }

        /// <summary>
        /// Reads the channel list field from the login's KCmdDirectory section.
        /// </summary>
        private static PelredexChannel[] Channels(PelredexCommand login) =>
            (PelredexChannel[])Child(login, PelredexCode.KCmdDirectory).GetFieldByName("Channel List");

        /// <summary>
        /// The type is not public, so it is fetched by name from the assembly that holds MApp.
        /// </summary>
        private static readonly Type BinaryMessage = typeof(Pelredex.Subcore.MApp).Assembly.GetType("Pelredex.Subcore.PelredexBinaryMessage");

        /// <summary>
        /// GetInstance with no arguments starts a message with no command set.
        /// </summary>
        private static object EngineMessage() => Call(null, "GetInstance");

        /// <summary>
        /// Calls a member of the engine's internal PelredexBinaryMessage; enum arguments by name.
        /// </summary>
        private static object Call(object message, string name, params object[] args)
        {
            // Single needs exactly one method with this name and this number of parameters. Two
            // overloads with the same count would make every Call to that name throw.
            var method = BinaryMessage.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            var types = method.GetParameters().Select(p => p.ParameterType).ToArray();
            // An enum parameter takes the member name as a string, so "KCmdLogin" becomes that
            // member of the parameter's enum type. Other arguments are passed on unchanged, and a
            // non-string given for an enum parameter throws InvalidCastException.
            return method.Invoke(message, args.Select((a, i) => types[i].IsEnum ? Enum.Parse(types[i], (string)a) : a).ToArray());
        }

        private static byte[] Bytes(object message)
        {
            // FinalizeMessage must run before the buffer is read. The buffer can be longer than
            // the frame, so only the first CommandSize bytes are kept.
            Call(message, "FinalizeMessage");
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var buffer = (byte[])BinaryMessage.GetProperty("Buffer", flags).GetValue(message);
            return buffer.Take((int)BinaryMessage.GetProperty("CommandSize", flags).GetValue(message)).ToArray();
        }

        /// <summary>
        /// The network side of ClientDispatcher: its NetworkDispatcher feeding its parser as OnData
        /// does, and the login frame of its Login.
        /// </summary>
        private sealed class Emulator
        {
            private readonly NetworkDispatcher _network = new NetworkDispatcher();
            /// <summary>
            /// The parser uses NativeBasic, the same UI mode that Login announces in its client
            /// info.
            /// </summary>
            private readonly PelredexParser _parser = new PelredexParser { UIMode = PelredexUIMode.NativeBasic };
            private readonly BlockingCollection<PelredexCommand> _logins = new BlockingCollection<PelredexCommand>();
            /// <summary>
            /// Each emulator picks a random client id, and both of its logins send that same id.
            /// </summary>
            private readonly uint _clientId = (uint)new Random().Next();

            internal Emulator()
            {
                // The handler is attached before the connection opens, so no reply can come in
                // unseen. ProcessData returns true once at least one frame is complete. The loop
                // then takes every complete command and keeps only the logins.
                _network.OnRecieveData += (data, size) =>
                {
                    if (_parser.ProcessData(data, size))
                        while (_parser.HasData())
                        {
                            var command = _parser.GetCommand();
                            if (command != null && command.Code == PelredexCode.KCmdLogin)
                                _logins.Add(command);
                        }
                };
                // The connection opens in the constructor, so Login can be called right after
                // construction.
                _network.CreateNewConnection(0x0100007f, 5454);
            }

            internal void Login(uint appId)
            {
                // Header: client id and app id. Then a KCmdLoginReq section with two 32-bit
                // values, the directory version 0, and the client info: screen 320 by 480, UI
                // mode, two bytes, locale and UTC offset.
                var message = new PelredexMessage(PelredexCode.KCmdLogin);
                message.Add32(_clientId);
                message.Add32(appId);
                message.Down(PelredexCode.KCmdLoginReq);
                message.Add32(1);
                message.Add32(0);
                message.StartNewSection(PelredexCode.KCmdDirectoryVersion);
                message.Add32(0);
                message.StartNewSection(PelredexCode.KCmdClientInfo);
                message.Add16(320);
                message.Add16(480);
                message.Add8((byte)PelredexUIMode.NativeBasic);
                message.Add8(0);
                message.Add8(5);
                message.Add16((ushort)CultureInfo.CurrentCulture.LCID);
                // The offset in minutes is cast to ushort, so a negative offset wraps: -300 is
                // sent as 65236.
                message.Add16((ushort)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes);
                _network.SendData(message.FinalizeMessage());
            }

            internal PelredexCommand NextLogin()
            {
                // Waits up to 30 seconds for a login reply, then fails with the message.
                Assert.True(_logins.TryTake(out var login, 30000), "No login reply");
                return login;
            }
        }
    }
}
