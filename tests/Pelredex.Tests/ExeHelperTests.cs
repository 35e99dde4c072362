/*
 * Runs the helper executable under mono as a child process, passing a DLL path and a command, and
 * checks what it prints to standard output. The last test instead has EngineRun start the helper
 * with RunDrabeRen and logs a client in to the app that the run serves.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// PelredexExeHelper.exe as the designer starts it: a DLL (or a solution folder) and a command.
    /// </summary>
    public class ExeHelperTests
    {
        private static string Helper(params string[] args)
        {
            // Arguments are joined with spaces, so any argument that can hold spaces must already
            // be quoted, as Dll does.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(EngineRun.BinDir, "PelredexExeHelper.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                // Standard output is read to its end before waiting for exit, because waiting
                // first could block on a full output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string Dll(string name) => "\"" + Path.Combine(EngineRun.BinDir, name) + "\"";

        [Fact]
        public void GetLibNameGivesTheServicesLibraryName()
        {
            // The static libraries' attribute has no Name: their file name stands in.
            Assert.Equal("DBService", Helper(Dll("DBService.dll"), "GetLibName"));
            Assert.Equal("Authentification", Helper(Dll("Authentification.dll"), "GetLibName"));
            // DispatcherService.dll reports a name other than its file name.
            Assert.Equal("PelredexDispatcher", Helper(Dll("DispatcherService.dll"), "GetLibName"));
        }

        [Fact]
        public void GetApiNameGivesTheApiOfTheTarget()
        {
            // The part after & narrows which API is asked for; with no part, DBService gives the
            // same generic API name as with UApps.
            Assert.Equal("ServiceAuthAPI", Helper(Dll("Authentification.dll"), "GetApiName&ServiceOnly"));
            Assert.Equal("AdminClientAuthAPI", Helper(Dll("Authentification.dll"), "GetApiName&ClientOnly"));
            Assert.Equal("DBAPI<Label12>", Helper(Dll("DBService.dll"), "GetApiName&UApps"));
            Assert.Equal("DBAPI<Label12>", Helper(Dll("DBService.dll"), "GetApiName"));
        }

        [Fact]
        public void GetLibNamespaceGivesTheApisNamespace()
        {
            Assert.Equal("Pelredex.Authentification", Helper(Dll("Authentification.dll"), "GetLibNamespace"));
            // A DLL path with no component behind it gets this fixed answer instead of a
            // namespace.
            Assert.Equal("Not pelredex component", Helper(Dll("Missing.dll"), "GetLibNamespace"));
        }

        [Fact]
        public void IsGenericTypeTellsByTheApisConstructor()
        {
            Assert.Equal("True", Helper(Dll("DBService.dll"), "IsGenericType"));
            Assert.Equal("False", Helper(Dll("Authentification.dll"), "IsGenericType"));
        }

        [Fact]
        public void AWrongNumberOfArgumentsPrintsNothing()
        {
            // With only the DLL, or with a command plus an extra argument, the helper writes
            // nothing.
            Assert.Equal("", Helper(Dll("DBService.dll")));
            Assert.Equal("", Helper(Dll("DBService.dll"), "GetLibName", "more"));
        }

        /// <summary>
        /// The engine runs on the solution's Output folder with the sandbox "SandBox", which it
        /// lower-cases, so here the app is deployed to Output/sandbox/App.
        /// </summary>
        [Fact]
        public void RunDrabeRenRunsTheAppDeployedInTheSolution()
        {
            using (var run = new EngineRun(Path.Combine("Output", "sandbox"), new[] { "Pelredex.TestApp.dll" }, null, "PelredexExeHelper.exe", "\"{0}\" RunDrabeRen"))
            {
                // Waits until the engine has registered the test app under id 1, the id the login
                // below uses.
                run.WaitFor("App \"Test App\" registered: 1");
                using (var client = new TestClient())
                {
                    client.Login(1, 1);
                    // The login reply comes first, and then the app's screen.
                    Assert.Equal(0, TestClient.Sections(client.Read())[0].Value[4]);
                    Assert.True(TestClient.HasText(client.Read(), "Hello from the test app"));
                }
                // The run's output must begin with the command the helper was given.
                Assert.StartsWith("RunDrabeRen", run.Output);
                // The helper runs the engine until it is ended.
                run.Stop(1);
            }
        }
    }
}
