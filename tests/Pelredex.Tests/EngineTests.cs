/*
 * Runs end-to-end tests against one engine process that the whole test class shares. The
 * EngineTestRun fixture starts the engine with the sandbox's apps and service and waits until it
 * is ready. Each test then opens its own TestClient, sends frames built with the client's helpers,
 * and checks both the frames read back and the lines the engine logs, through WaitFor. Apps are
 * found by the id the run reports for their name. SandboxControlTests instead starts its own host
 * process, drives it through console input and polls its output for the sandbox state. The obdenix
 * extern alias lets the push test reach ObdeNix.PushServer from the assembly referenced under that
 * alias.
 */
extern alias obdenix;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using ObdeNix;
using ObdeNix.Data;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// The engine with the engine test app and the test app in the sandbox "demo" and the engine
    /// test service in Library; clients log in to app 1 or 2 and look for the app's Trace lines.
    /// </summary>
    public sealed class EngineTestRun : IDisposable
    {
        /// <summary>
        /// xUnit builds this once per test class through IClassFixture and disposes it after the
        /// class's last test, so every test in EngineTests talks to the same engine process and
        /// sandbox.
        /// </summary>
        internal EngineRun Run { get; } = new EngineRun("demo", new[] { "Pelredex.EngineTestApp.dll", "Pelredex.TestApp.dll" }, new[] { "Pelredex.EngineTestService.dll" });

        public EngineTestRun()
        {
            // Construction blocks until the engine's output contains "KCmdScreen", so no test
            // connects before that line has been logged.
            Run.WaitFor("KCmdScreen");
        }

        /// <summary>
        /// Cleanup is left to EngineRun.Dispose, which runs once all tests of the class are done.
        /// </summary>
        public void Dispose() => Run.Dispose();
    }

    public class EngineTests : IClassFixture<EngineTestRun>
    {
        private readonly EngineTestRun _fixture;
        private readonly EngineRun _run;

        public EngineTests(EngineTestRun fixture)
        {
            _fixture = fixture;
            _run = fixture.Run;
        }

        /// <summary>
        /// A client logged in to the engine test app, showing its menu.
        /// </summary>
        private TestClient Open(PelredexUIMode mode = PelredexUIMode.NativeBasic)
        {
            var client = new TestClient();
            // AppId looks the app up by its registered name, so the login reaches the engine test
            // app whatever id the engine gave it.
            client.Login(1, _fixture.Run.AppId("Engine Test"), mode);
            // The first frame is the login reply, and byte 4 of its first section must be 0, as
            // for a successful login; any other value fails here, before the menu is read.
            Assert.Equal(0, TestClient.Sections(client.Read())[0].Value[4]);
            // The second frame is the app's first screen, and the tests press its buttons by index
            // through client.Menu, so it must be read before Open returns.
            client.Menu = client.Read();
            return client;
        }

        [Fact]
        public void NativeBasicAndBasicClientsGetTheirScreens()
        {
            using (var client = Open())
            {
                // Byte 3 of a frame holds its command code; in NativeBasic mode the menu comes as
                // a KCmdPic frame whose first section, parsed from offset 18, is KCmdScreen.
                Assert.Equal((byte)PelredexCode.KCmdPic, client.Menu[3]);
                Assert.Equal(PelredexCode.KCmdScreen, TestClient.Sections(client.Menu, 18)[0].Key);
                Assert.True(TestClient.HasText(client.Menu, "Unknown"));
            }
            using (var client = Open(PelredexUIMode.Basic))
            {
                // In Basic mode the same menu is sent as exactly these four sections, in this
                // order; an extra, missing or reordered section fails the array comparison.
                var codes = TestClient.Sections(client.Menu, 18).Select(s => s.Key).ToArray();
                Assert.Equal(new[] { PelredexCode.KCmdNewPic, PelredexCode.KCmdBlock, PelredexCode.KCmdCanvasFlags, PelredexCode.KCmdControls }, codes);
                // Button 0 leads to the main screen, which must hold exactly two sections of the
                // two fragment kinds between them.
                var main = client.Press(client.Menu, PelredexCode.KCmdButton, 0);
                var fragments = TestClient.Sections(main, 18).Where(s => s.Key == PelredexCode.KCmdFragments || s.Key == PelredexCode.KCmdTextFragments).ToList();
                Assert.Equal(2, fragments.Count);
                // Each fragment must carry a PNG or JPEG signature found past its first byte;
                // IndexOf must return more than 0, so a signature at offset 0, or none at all,
                // fails.
                Assert.All(fragments, s => Assert.True(TestClient.IndexOf(s.Value, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }) > 0 || TestClient.IndexOf(s.Value, new byte[] { 0xFF, 0xD8, 0xFF }) > 0));
            }
        }

        [Fact]
        public void ScreenFromUbiqmlIsTheScreenBuiltInCode()
        {
            // Button 0 gives the screen built from Ubiqml and button 1 the one built in code; each
            // press uses a fresh client, so both start from the same menu.
            byte[] xml, code;
            using (var client = Open())
                xml = client.Press(client.Menu, PelredexCode.KCmdButton, 0);
            using (var client = Open())
                code = client.Press(client.Menu, PelredexCode.KCmdButton, 1);
            // Every control kind must appear in the Ubiqml screen with a nonzero id, because
            // ControlId gives 0 when a control is absent; the failure message names the missing
            // code.
            foreach (var control in new[] { PelredexCode.KCmdLinearLayout, PelredexCode.KCmdTextLabel, PelredexCode.KCmdButton, PelredexCode.KCmdTextField,
                PelredexCode.KCmdCheckBox, PelredexCode.KCmdDropBox, PelredexCode.KCmdList, PelredexCode.KCmdSelectable, PelredexCode.KCmdImageBlock,
                PelredexCode.KCmdImageButton, PelredexCode.KCmdGrid, PelredexCode.KCmdAbsoluteLayout, PelredexCode.KCmdShapeRectangle,
                PelredexCode.KCmdShapeEllipse, PelredexCode.KCmdCell, PelredexCode.KCmdShapeLine, PelredexCode.KCmdImages })
                Assert.True(TestClient.ControlId(xml, control) > 0, control + " is missing");
            // Images take a process-wide id, so the two screens differ in it alone.
            WithoutImageId(xml);
            WithoutImageId(code);
            // Once the image ids are zeroed, the frames must match byte for byte from offset 12
            // on; the first 12 bytes are left out, since the two frames go to different clients.
            Assert.Equal(xml.Skip(12), code.Skip(12));
        }

        [Fact]
        public void AnUnknownTagGivesNoElementAndABadValueEndsTheApp()
        {
            using (var client = Open())
            {
                // Button 3 loads a screen with a tag the engine doesn't know; the app logs that
                // the loaded element is null and keeps running.
                client.Press(client.Menu, PelredexCode.KCmdButton, 3);
                _run.WaitFor(client.ClientId + ") Engine Test: Unknown loaded: null");
                // Button index 2 of the menu makes the app throw an OverflowException, as the
                // awaited log line shows.
                client.Send(client.Event(PelredexCode.KCmdControlEvent, 1, (ushort)TestClient.ControlId(client.Menu, PelredexCode.KCmdButton, 2)));
                _run.WaitFor(client.ClientId + ") Engine Test: Exception: System.OverflowException");
                // The app's end closes the client's connection, so the next read throws
                // IOException instead of returning a frame.
                Assert.Throws<IOException>(() => client.Read());
            }
        }

        [Fact]
        public void ControlEventsAndTheirDataReachTheApp()
        {
            using (var client = Open())
            {
                var main = client.Press(client.Menu, PelredexCode.KCmdButton, 0);
                var submit = client.Event(PelredexCode.KCmdControlEvent, 2, (ushort)TestClient.ControlId(main, PelredexCode.KCmdButton));
                // The control-data section starts with the number of entries, here 4, and then
                // gives each entry as a control id followed by a value in that control's own
                // format.
                submit.StartNewSection(PelredexCode.KCmdControlData);
                submit.Add16(4);
                submit.Add16((ushort)TestClient.ControlId(main, PelredexCode.KCmdTextField));
                // The text field's value is its length in characters, 5, followed by its UTF-16
                // bytes, 10 of them.
                submit.Add16(5);
                submit.AddData(Encoding.Unicode.GetBytes("hello"));
                submit.Add16((ushort)TestClient.ControlId(main, PelredexCode.KCmdCheckBox));
                // The check box takes a single byte; 0 is reported by the app as checked=False.
                submit.Add8(0);
                submit.Add16((ushort)TestClient.ControlId(main, PelredexCode.KCmdDropBox));
                // The drop box and the list take 16-bit values: 0 becomes index=0 and 1 becomes
                // focus=1 in the app's Submit line.
                submit.Add16(0);
                submit.Add16((ushort)TestClient.ControlId(main, PelredexCode.KCmdList));
                submit.Add16(1);
                client.Send(submit);
                // The reply is read and dropped, so the client's stream stays in step with the
                // engine before the log line is awaited.
                client.Read();
                _run.WaitFor(client.ClientId + ") Engine Test: Submit: text=hello, checked=False, index=0, focus=1");

                // Each control is clicked on its own and its log text checked; the text field's
                // click reports "hello" because the value submitted above is still held by the
                // app.
                var clicks = new Dictionary<PelredexCode, string>
                {
                    { PelredexCode.KCmdTextField, "Clicked input: hello" },
                    { PelredexCode.KCmdCheckBox, "Clicked check box" },
                    { PelredexCode.KCmdDropBox, "Clicked drop box" },
                    { PelredexCode.KCmdList, "Clicked list box: 1" },
                    { PelredexCode.KCmdSelectable, "Clicked selectable area" },
                    { PelredexCode.KCmdImageButton, "Pressed image button" },
                };
                foreach (var click in clicks)
                {
                    client.Send(client.Event(PelredexCode.KCmdControlEvent, 1, (ushort)TestClient.ControlId(main, click.Key)));
                    client.Read();
                    _run.WaitFor(client.ClientId + ") Engine Test: " + click.Value);
                }
            }
        }

        [Fact]
        public void KeysResizeAndRedrawReachTheApp()
        {
            using (var client = Open())
            {
                // A key that only logs is answered with a KCmdNull frame rather than a picture.
                client.Send(client.Key('9'));
                Assert.Equal((byte)PelredexCode.KCmdNull, client.Read()[3]);
                _run.WaitFor(client.ClientId + ") Engine Test: Key 9");

                // The resize event carries width 480 and height 320, then one more 16-bit 0; the
                // app redraws, so a KCmdPic comes back, and it logs the new size.
                var resize = client.Event(PelredexCode.KCmdScreenResizeEvent, 480, 320);
                resize.Add16(0);
                client.Send(resize);
                Assert.Equal((byte)PelredexCode.KCmdPic, client.Read()[3]);
                _run.WaitFor(client.ClientId + ") Engine Test: Resized 480x320");

                // A bare KCmdPic message with a KCmdBlocksReq section asks for the screen's blocks
                // again, and the engine answers with a picture.
                var blocks = new PelredexMessage(PelredexCode.KCmdPic, client.ClientId, 0);
                blocks.Down(PelredexCode.KCmdBlocksReq);
                client.Send(blocks);
                Assert.Equal((byte)PelredexCode.KCmdPic, client.Read()[3]);
            }
        }

        [Fact]
        public void LogoffSuspendsTheAppAndLogoutEndsIt()
        {
            uint clientId;
            using (var client = Open())
            {
                // The id is kept so that later clients can log in as this same client and meet
                // whatever app state belongs to it.
                clientId = client.ClientId;
                // Moving to the main screen first lets the next login tell a resumed app, which
                // shows its text field, from a fresh one, which shows the menu.
                client.Press(client.Menu, PelredexCode.KCmdButton, 0);
                client.Send(client.Session(PelredexCode.KCmdLogoff));
                Assert.Throws<IOException>(() => client.Read());
            }
            using (var client = new TestClient(clientId))
            {
                client.Login(1, _fixture.Run.AppId("Engine Test"));
                // The first read is the login reply; the second is the screen the app resumes
                // with.
                client.Read();
                Assert.True(TestClient.ControlId(client.Read(), PelredexCode.KCmdTextField) > 0);
                // Logout, unlike logoff, ends the app, and the engine then logs Terminated for
                // this client id.
                client.Send(client.Session(PelredexCode.KCmdLogout));
                Assert.Throws<IOException>(() => client.Read());
            }
            _run.WaitFor(clientId + ") Engine Test: Terminated");
            using (var client = new TestClient(clientId))
            {
                client.Login(1, _fixture.Run.AppId("Engine Test"));
                client.Read();
                // After logout the app starts over at its menu, which has no text field, so
                // ControlId gives 0.
                Assert.Equal(0, TestClient.ControlId(client.Read(), PelredexCode.KCmdTextField));
            }
        }

        [Fact]
        public void SwitchChannelGoesBetweenTheSandboxsAppsAndAnUnknownAppIsTerminated()
        {
            using (var client = Open())
            {
                // The Engine Test app is put on its main screen before switching away, so that
                // switching back can show it kept that screen.
                client.Press(client.Menu, PelredexCode.KCmdButton, 0);
                client.Send(client.Switch(_fixture.Run.AppId("Test App")));
                Assert.True(TestClient.HasText(client.Read(), "Hello from the test app"));
                client.Send(client.Switch(_fixture.Run.AppId("Engine Test")));
                Assert.True(TestClient.ControlId(client.Read(), PelredexCode.KCmdTextField) > 0);
                // The sandbox holds only two apps, so 99 names none of them; the reply's first
                // section then has key 0x1A and 1 at byte 4.
                client.Send(client.Switch(99));
                var terminate = TestClient.Sections(client.Read());
                Assert.Equal(0x1A, (int)terminate[0].Key);
                Assert.Equal(1, terminate[0].Value[4]);
            }
        }

        [Fact]
        public void LocationAndBarcodeCallsGoToTheClientAndItsRepliesReachTheApp()
        {
            using (var client = Open())
            {
                // Key 1 makes the app call the client's positioning function, which arrives as a
                // KCmdFunc frame.
                client.Send(client.Key('1'));
                var call = client.Frame(PelredexCode.KCmdFunc);
                Assert.Equal((byte)PelredexCode.KCmdFunc, call[3]);
                var section = TestClient.Sections(call)[0].Value;
                // In the call section, byte 3 is KCmdFuncCall, byte 4 the function, byte 5 a 0,
                // bytes 6 and 7 the call id and byte 8 the subcode; the result below carries the
                // same call id.
                Assert.Equal(new byte[] { (byte)PelredexCode.KCmdFuncCall, (byte)PelredexFunctionCode.Positioning, 0 }, new[] { section[3], section[4], section[5] });
                Assert.Equal((byte)PelredexPositioningSubcode.Init, section[8]);
                var position = client.FunctionResult(PelredexFunctionCode.Positioning, BitConverter.ToUInt16(section, 6));
                // The result's fields are sent in this order; the app logs the two doubles, 59.9
                // and 30.3, and the first 16-bit value, 12.
                position.Add8(2);
                position.Add8(0);
                position.AddDouble(59.9);
                position.AddDouble(30.3);
                position.Add16(12);
                position.Add16(5);
                position.Add16(6);
                position.Add32(0);
                position.AddDouble(90);
                client.Send(position);
                _run.WaitFor(client.ClientId + ") Engine Test: Position OK 59.9 30.3 12");

                client.Send(client.Key('2'));
                // Key 2 stops positioning, and the next call carries the Stop subcode at byte 8.
                Assert.Equal((byte)PelredexPositioningSubcode.Stop, TestClient.Sections(client.Frame(PelredexCode.KCmdFunc))[0].Value[8]);

                // Key 3 calls the barcode function. Its result is two strings, the code and its
                // format, each written as a 16-bit length in characters followed by the UTF-16
                // bytes; for example 13, then 26 bytes, for the code.
                client.Send(client.Key('3'));
                section = TestClient.Sections(client.Frame(PelredexCode.KCmdFunc))[0].Value;
                Assert.Equal((byte)PelredexFunctionCode.Barcodes, section[4]);
                var barcode = client.FunctionResult(PelredexFunctionCode.Barcodes, BitConverter.ToUInt16(section, 6));
                foreach (var text in new[] { "4006381333931", "EAN13" })
                {
                    barcode.Add16((ushort)text.Length);
                    barcode.AddData(Encoding.Unicode.GetBytes(text));
                }
                client.Send(barcode);
                _run.WaitFor(client.ClientId + ") Engine Test: Barcode OK 4006381333931 EAN13");
            }
        }

        [Fact]
        public void SendNotificationReachesTheEmulatorsPushServer()
        {
            // The push server runs inside the test process; its handler joins client id, app id
            // and text with spaces, so a single string comparison checks all three.
            var pushes = new BlockingCollection<string>();
            var server = new obdenix::ObdeNix.PushServer();
            server.PushReceived += (clientId, appId, text) => pushes.Add(clientId + " " + appId + " " + text);
            server.Start();
            try
            {
                using (var client = Open())
                {
                    // Key 4 makes the app send a notification; TryTake waits up to 30000 ms for it
                    // to reach the server and fails the test otherwise.
                    client.Send(client.Key('4'));
                    string push;
                    Assert.True(pushes.TryTake(out push, 30000));
                    Assert.Equal(client.ClientId + " " + _fixture.Run.AppId("Engine Test") + " Hello push", push);
                }
            }
            finally
            {
                // The server is stopped in finally, so a failed assertion doesn't leave it running
                // for the tests that follow.
                server.Stop();
            }
        }

        [Fact]
        public void TheServicePortHandsRawBytesToTheServicesInnerPort()
        {
            // The service logs this once its inner port 7001 is set up; waiting for the line keeps
            // the handshake from racing the service's start.
            _run.WaitFor("EngineTestService: Port 7001: Success");
            // 5445 is the engine's service port on the local machine; each connection starts with
            // the six-byte handshake naming an inner port.
            using (var socket = new TcpClient("127.0.0.1", 5445))
            {
                var stream = socket.GetStream();
                stream.Write(Handshake(7001), 0, 6);
                // An answer of 0 accepts the handshake; after it, the bytes written go to the
                // service, which echoes them back.
                Assert.Equal(0, stream.ReadByte());
                var raw = Encoding.ASCII.GetBytes("raw bytes");
                stream.Write(raw, 0, raw.Length);
                var echo = new byte[raw.Length];
                int read = 0;
                // Read can return fewer bytes than asked, so it is called again until all 9 bytes
                // of the echo are in.
                while (read < echo.Length)
                    read += stream.Read(echo, read, echo.Length - read);
                Assert.Equal(raw, echo);
                _run.WaitFor("EngineTestService: Port data: raw bytes");
            }
            using (var socket = new TcpClient("127.0.0.1", 5445))
            {
                socket.GetStream().Write(Handshake(7002), 0, 6);
                // An inner port that no service opened gets the answer 1 instead of 0.
                Assert.Equal(1, socket.GetStream().ReadByte());
            }
            using (var socket = new TcpClient("127.0.0.1", 5445))
            {
                // A client that ends before its handshake is closed unanswered.
                socket.Client.Shutdown(SocketShutdown.Send);
                // ReadByte returns -1 at end of stream, so the engine closed its side without
                // writing a single byte.
                Assert.Equal(-1, socket.GetStream().ReadByte());
            }
        }

        /// <summary>
        /// The certificate and the inner port, in one write.
        /// </summary>
        private static byte[] Handshake(ushort port) => BitConverter.GetBytes(1u).Concat(BitConverter.GetBytes(port)).ToArray();

        [Fact]
        public void InterfaceCallsBetweenAnAppAndAService()
        {
            using (var client = Open())
            {
                // Key 5 runs the app's interface calls to the service; the four awaited lines are
                // the app's side of an ask, a soft ask, a notification and a pushed message.
                client.Send(client.Key('5'));
                client.Read();
                string app = client.ClientId + ") Engine Test: ";
                foreach (var line in new[] { app + "Ask: answer", app + "SoftAsk: answer", app + "Received notification", app + "Received pushed" })
                    _run.WaitFor(line);
                // Key 7 closes the app's subscription, which the service logs as a closed
                // subscriber.
                client.Send(client.Key('7'));
                client.Read();
                _run.WaitFor("EngineTestService: Subscriber closed:");
            }
        }

        /// <summary>
        /// A subscription to a name nobody publishes fails after its minute; the app, quiet meanwhile,
        /// gets its client pinged.
        /// </summary>
        [Fact]
        public void ASubscriptionNobodyAnswersFailsAndAQuietClientIsPinged()
        {
            using (var client = Open())
            {
                client.Send(client.Key('6'));
                // The longer wait passed here leaves room for the subscription's own timeout to
                // run out before WaitFor gives up.
                _run.WaitFor(client.ClientId + ") Engine Test: Host is not found: NobodyBox", 90);
                // Frames are read and dropped until a ping arrives; a read that gets no frame in
                // time throws and fails the test.
                while (client.Read(130)[3] != (byte)PelredexCode.KCmdPing)
                {
                }
            }
        }

        /// <summary>
        /// Zeroes the 8x8 image's id where the screen's image section and its references name it.
        /// </summary>
        private static void WithoutImageId(byte[] frame)
        {
            // The images section's offset is 18 plus the lengths of all sections before it; for
            // example, sections of 40 and 160 bytes put it at 218.
            int images = 18 + TestClient.Sections(frame, 18).TakeWhile(s => s.Key != PelredexCode.KCmdImages).Sum(s => s.Value.Length);
            // The id is the 4 bytes at offset 6 of that section; references to the image repeat
            // those bytes followed by 8, 0, 8, 0, which are two 16-bit 8s.
            var reference = frame.Skip(images + 6).Take(4).Concat(new byte[] { 8, 0, 8, 0 }).ToArray();
            // The frame is changed in place, so the caller compares the zeroed copies.
            Array.Clear(frame, images + 6, 4);
            // Each reference found has its 4 id bytes zeroed, and the search then starts again
            // from the frame's beginning.
            for (int i = TestClient.IndexOf(frame, reference); i > 0; i = TestClient.IndexOf(frame, reference))
                Array.Clear(frame, i, 4);
        }
    }

    public class SandboxControlTests
    {
        /// <summary>
        /// The engine run by a host as the engine manager (011) runs it: reloads, stops and starts
        /// by certificate, removes a sandbox, and stops one the resource watchdog finds too big.
        /// </summary>
        [Fact]
        public void SandboxesAreReloadedStoppedStartedWatchedAndRemoved()
        {
            // A separate run using the host executable, so the sandbox it stops and removes is not
            // the one the other test classes share.
            using (var run = new EngineRun("demo", new[] { "Pelredex.TestApp.dll" }, null, "Pelredex.EngineHost.exe"))
            {
                // The host is driven by console commands, and Running polls until the host reports
                // the sandbox started.
                run.Input("watch 500 1", "run", "new demo");
                Running(run, true);
                run.Input("reload demo");
                // Reload unloads the sandbox first; it must then come back running.
                run.WaitFor("Sandbox unloaded: demo");
                Running(run, true);

                // A second copy of the test app under another file name carries the same UID, and
                // the host logs the clash.
                File.Copy(Path.Combine(EngineRun.BinDir, "Pelredex.TestApp.dll"), Path.Combine(run.MainDir, "demo", "App", "Copy.dll"));
                run.WaitFor("Dll with such UID already exists");

                // Stop and start name the sandbox by 1, and the reported running state must follow
                // each command.
                run.Input("stop 1");
                Running(run, false);
                run.Input("start 1");
                Running(run, true);

                // 2 << 20 is 2097152 bytes, or 2 MB, twice the 1 MB limit in the watchdog's log
                // line, so the watchdog stops the sandbox.
                File.WriteAllBytes(Path.Combine(run.MainDir, "demo", "Data", "big"), new byte[2 << 20]);
                run.WaitFor("[demo] Stopped because sandbox size is 2 MB, and limit is 1 MB");
                Running(run, false);
                // With the file gone the sandbox is under the limit again and can be started.
                File.Delete(Path.Combine(run.MainDir, "demo", "Data", "big"));
                run.Input("start 1");
                Running(run, true);
                run.Input("remove demo");
                run.WaitFor("Sandbox \"demo\" removed");
                Running(run, false);
            }
        }

        /// <summary>
        /// Asks the host until the sandbox is running, or is not, as expected.
        /// </summary>
        private static void Running(EngineRun run, bool running)
        {
            // Polls for up to 60 seconds, asking the host again every 300 ms.
            var end = DateTime.Now.AddSeconds(60);
            string expected = "Running demo: " + running;
            // Only the latest "Running demo: " line counts; bool's text form makes the expected
            // line "Running demo: True" or "Running demo: False".
            while (run.Output.Split('\n').LastOrDefault(l => l.StartsWith("Running demo: ")) != expected)
            {
                // On timeout the failure message carries the host's whole output.
                Assert.True(DateTime.Now < end, "Not \"" + expected + "\":\n" + run.Output);
                run.Input("running demo");
                System.Threading.Thread.Sleep(300);
            }
        }
    }
}
