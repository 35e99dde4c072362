/*
 * Starts the engine with a sandbox through EngineRun and checks its console output, the
 * directories it creates and its answers on the network. Each test first waits for a known trace,
 * so the engine has finished starting before it is probed.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using ObdeNix;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// ConsoleServer starts the engine with a sandbox and the emulator stand-in, as its users do.
    /// </summary>
    public class ConsoleServerTests
    {
        [Fact]
        public void StartsSandboxAndTheEmulatorSeesTheAppsFirstScreen()
        {
            using (var run = new EngineRun("demo", new[] { "Pelredex.TestApp.dll" }))
            {
                run.WaitFor("KCmdScreen");
                Assert.True(Directory.Exists(Path.Combine(run.MainDir, "demo", "Data")));
                Assert.True(Directory.Exists(Path.Combine(run.MainDir, "Library")));
                using (new TcpClient("127.0.0.1", 5445)) { }
                string output = run.Output;
                Assert.Contains("Pipe command: -connect 0", output);
                Assert.Contains("KCmdLoginResponse (5 bytes): Success", output);
                Assert.Contains("app 1: Test App", output);
                Assert.Contains("\"Hello from the test app\"", output);

                // Stop returns the engine's exit code, which must be 255 here.
                Assert.Equal(255, run.Stop());
                Assert.Contains("Terminating", run.Output);
            }
        }

        [Fact]
        public void LoginErrorsAreAnsweredWithTheirFlags()
        {
            using (var run = new EngineRun("demo", new[] { "Pelredex.TestApp.dll" }))
            {
                run.WaitFor("KCmdScreen");
                using (var client = new TestClient())
                {
                    client.Login(77, 1);
                    var reply = TestClient.Sections(client.Read());
                    Assert.Equal(PelredexCode.KCmdLoginResponse, reply[0].Key);
                    // For the first login only the low bit of byte 4 of the response is checked;
                    // for the second, the whole byte must equal 2 and a directory section must
                    // follow.
                    Assert.Equal(1, reply[0].Value[4] & 1);

                    client.Login(1, 9);
                    reply = TestClient.Sections(client.Read());
                    Assert.Equal(2, reply[0].Value[4]);
                    Assert.Equal(PelredexCode.KCmdDirectory, reply[1].Key);
                }
            }
        }

        [Fact]
        public void SandboxWithABadNameIsRefused()
        {
            using (var run = new EngineRun("Bad Name!", new string[0]))
            {
                run.WaitFor("Name must consist of english letters and numbers");
                // A refused name must never reach registration, so "registered" must not appear
                // anywhere in the output.
                Assert.DoesNotContain("registered", run.Output);
            }
        }
    }
}
