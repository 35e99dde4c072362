/*
 * Starts one engine per test class with the database service and its test app, then waits until
 * the app traces that all its jobs are done. Each test then checks the trace line one job wrote.
 * Results are key=value pairs separated by spaces, and a slash separates two parts of one job's
 * result. The reload test copies the app DLL into the sandbox's App folder again and waits for a
 * second registration. It then logs a client in and waits for the reloaded app to trace what it
 * read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// The engine with DBService.dll and protobuf-net.dll in Library and the DB test app in the
    /// sandbox "demo": the app, started by the stand-in, does the store's jobs through DBAPI.
    /// </summary>
    public sealed class DBRun : IDisposable
    {
        /// <summary>
        /// Created in an initializer, so the engine has started before the constructor body waits
        /// on it.
        /// </summary>
        internal EngineRun Run { get; } = new EngineRun("demo", new[] { "Pelredex.DBTestApp.dll" }, new[] { "DBService.dll", "protobuf-net.dll" });

        public DBRun()
        {
            Run.WaitFor("DB done", 120);
        }

        public void Dispose() => Run.Dispose();
    }

    public class DBServiceTests : IClassFixture<DBRun>
    {
        private readonly EngineRun _run;

        public DBServiceTests(DBRun fixture)
        {
            _run = fixture.Run;
        }

        /// <summary>
        /// What the app traced for a job in its first run.
        /// </summary>
        private string Result(string job) => _run.Traced(": DB " + job + ": ");

        private string DataFile(string name) => Path.Combine(_run.MainDir, "demo", "Data", name);

        [Fact]
        public void DirectoryRegistersATypeAndGivesItsInfoBack()
        {
            Assert.Equal("1", Result("assemblies"));
            // The registered type leaves a file in Data whose name begins with the
            // assembly-qualified type name.
            Assert.Contains(Directory.GetFiles(DataFile("")), f => Path.GetFileName(f).StartsWith("Pelredex.DBService.TypeInfo.TypeInfo, DBService"));
            Assert.Equal("0=kept", Result("directory"));
        }

        [Fact]
        public void SaveAndGetOneAndSeveral()
        {
            Assert.Equal("0 a", Result("save"));
            Assert.Equal("1=b 2=c", Result("save many"));
            Assert.Equal("0=a 2=c", Result("get many"));
            Assert.Equal("0=a 1=b 2=c", Result("get all"));
        }

        [Fact]
        public void SaveIntoANamedDatabase()
        {
            Assert.Equal("0 1", Result("save to db"));
            Assert.True(File.Exists(DataFile("Archive.bin")));
        }

        [Fact]
        public void UpdateOneSeveralAndAll()
        {
            Assert.Equal("True A", Result("update"));
            Assert.Equal("True 0=A 1=B 2=C", Result("update many"));
            // The slash separates the objects the update touched from the full contents that
            // follow it.
            Assert.Equal("0=A 3=D / 0=A 1=B 2=C 3=D", Result("update all"));
        }

        [Fact]
        public void RemoveOneSeveralAndAll()
        {
            Assert.Equal("True True 0=A", Result("remove"));
            Assert.Equal("True ", Result("remove all"));
        }

        [Fact]
        public void GetOrRemoveOfAKeyNeverSavedFails()
        {
            Assert.Equal("null False", Result("missing"));
            Assert.Equal("null False", Result("ext missing"));
        }

        [Fact]
        public void ExtendedSaveAndGetByKeyValuesAndPairs()
        {
            Assert.Equal("True True", Result("ext save"));
            Assert.Equal("Bob/Oslo Cid/Rome Ann/Oslo Ann/Oslo,Bob/Oslo", Result("ext get"));
            Assert.Equal("1=Ann/Oslo 3=Cid/Rome / Ann=Ann/Oslo Bob=Bob/Oslo Cid=Cid/Rome", Result("ext get many"));
        }

        [Fact]
        public void KeysMaxKeyAndExistence()
        {
            Assert.Equal("1,2,3 3 True False True False", Result("keys"));
        }

        [Fact]
        public void ExtendedUpdateByKeyValuesAndPairs()
        {
            Assert.Equal("True True True 1=Ann/Rome 2=Bob/Rome 3=Cid/Pisa", Result("ext update"));
            Assert.Equal("True 1=Ann/Rome 2=Bob/Rome 3=Cid/Oslo 4=Dan/Oslo", Result("ext update all"));
        }

        [Fact]
        public void ExtendedRemoveByKeyValuesAndPairs()
        {
            Assert.Equal("True True True 3=Cid/Oslo", Result("ext remove"));
            Assert.Equal("True True ", Result("ext remove all"));
        }

        [Fact]
        public void ASecondObjectWithAnExistingUniqueKeyIsRefused()
        {
            Assert.Equal("True False False", Result("unique"));
        }

        [Fact]
        public void ObjectsSavedAreThereAfterTheSandboxReloads()
        {
            Assert.Equal("null / null", Result("kept"));
            // The DLL is copied over the deployed one with overwrite set; the loop below then
            // waits for the registration line to appear a second time.
            File.Copy(Path.Combine(EngineRun.BinDir, "Pelredex.DBTestApp.dll"), Path.Combine(_run.MainDir, "demo", "App", "Pelredex.DBTestApp.dll"), true);
            var end = DateTime.Now.AddSeconds(60);
            // Polls the output every 200 ms for up to 60 seconds, failing with the full output if
            // fewer than two registrations appear.
            while (Regex.Matches(_run.Output, "App \"DB Test App\" registered").Count < 2)
            {
                Assert.True(DateTime.Now < end, "No reload in the output:\n" + _run.Output);
                Thread.Sleep(200);
            }

            using (var client = new TestClient())
            {
                // Logs a client into app 1, after which the reloaded app must trace the values its
                // first run saved.
                client.Login(1, 1);
                _run.WaitFor(": DB kept: 0=kept / Eve/Oslo");
            }
        }
    }
}
