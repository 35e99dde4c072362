/*
 * Tests the deploy tool's jobs that need no running IDE, on the model files in Data and the DLLs
 * built beside the tests. It checks validation of the app template, generation of message source
 * from a service assembly, and reading the deploy settings. It also checks the socket listener,
 * which keeps received text in its static Content, and creating and unloading an app domain. The
 * listener and app domain tests work with threads, sockets and domains, so they retry or clean up
 * in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using OpenItem;
using Xunit;

namespace Pelredex.Tests
{
    /// <summary>
    /// 006 OpenItem's jobs that need no running Visual Studio, on the model files in Data/ and the
    /// built DLLs beside the tests.
    /// </summary>
    public class OpenItemTests
    {
        [Fact]
        public void ValidationTellsWhetherTheApplicationUsesTheAppTemplate()
        {
            // Validation1 returns whether the model uses the app template. Validation returns
            // nothing, so the last call only checks that it does not throw on a good model.
            Assert.True(GetInfo.Validation1(TorlaVoTests.DataFile("Components.torlavo")));
            Assert.False(GetInfo.Validation1(TorlaVoTests.DataFile("NoAppTemplate.torlavo")));
            GetInfo.Validation(TorlaVoTests.DataFile("Components.torlavo"));
        }

        [Fact]
        public void ValidationOfAMissingModelThrows()
        {
            // Assert.Throws needs exactly Exception, not a subclass, when the model file is
            // missing.
            Assert.Throws<Exception>(() => GetInfo.Validation(TorlaVoTests.DataFile("Missing.torlavo")));
        }

        [Fact]
        public void ProcessAssemblyWritesTheServicesMessageAsSource()
        {
            // The assembly is read from the bin folder. The result is C# source text for the
            // message subclass in it, split into lines below.
            string source = GetInfo.ProcessAssembly("Pelredex.TestService.dll", EngineRun.BinDir);

            // The source ends with a newline, so the last element after the split is empty and the
            // closing brace is second to last.
            string[] lines = source.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("public class OrderMsg : IntMessage", lines[0]);
            Assert.Equal("\tpublic OrderMsg(Int32 orderId,String item){}", lines[2]);
            Assert.Contains("\tpublic Int32 OrderId", lines);
            Assert.Contains("\tpublic String Item", lines);
            Assert.Contains("\tpublic OrderState State", lines);
            // One accessor line for each of the three properties. The properties themselves are
            // only checked to be present, in any order.
            Assert.Equal(3, lines.Count(l => l == "\t\tget; set;"));
            Assert.Equal("}", lines[lines.Length - 2]);
        }

        [Fact]
        public void ProcessAssemblyWithoutAMessageSubclassSaysSo()
        {
            // ServerCore.dll has no message subclass, so the result is this sentence instead of
            // source.
            Assert.Equal("Should be defined the component", GetInfo.ProcessAssembly("ServerCore.dll", EngineRun.BinDir));
        }

        [Fact]
        public void SettingsReadTheDeployServerConfig()
        {
            // Without Visual Studio the solution folder is unknown and the constructor looks in
            // \Output\SandBox\ at the root; the document is given the test's file instead.
            var settings = (Settings)FormatterServices.GetUninitializedObject(typeof(Settings));
            var document = new XmlDocument();
            document.Load(TorlaVoTests.DataFile("DeploySettings.xml"));
            typeof(Settings).GetField("_xmlDocument", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(settings, document);

            // The setting is returned as the type of the default: a string for "none", an int for
            // 0.
            Assert.Equal("sandbox", settings.GetSetting("SandBox", "none"));
            Assert.Equal(5454, settings.GetSetting("ClientPort", 0));
            Assert.Equal(5445, settings.GetSetting("ServicePort", 5445));
            // The SandBox value is not a number, so asking for it as an int throws FormatException
            // instead of returning the default.
            Assert.Throws<FormatException>(() => settings.GetSetting("SandBox", 0));
        }

        [Fact]
        public void SocketListenerKeepsTheTextItReceives()
        {
            // The listener runs on a background thread so it cannot keep the test process alive.
            new Thread(AsynchronousSocketListener.StartListening) { IsBackground = true }.Start();
            IPAddress address = Dns.Resolve(Dns.GetHostName()).AddressList[0];
            byte[] text = Encoding.ASCII.GetBytes("deploy Shop");
            // The listener may not be bound yet when the test starts. A refused connection raises
            // SocketException and is retried after 100 ms, for up to 50 tries, until the static
            // Content holds the text.
            for (int i = 0; AsynchronousSocketListener.Content != "deploy Shop"; i++)
            {
                Assert.True(i < 50, "no text received on port 11000");
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(address, 11000);
                        client.GetStream().Write(text, 0, text.Length);
                        Thread.Sleep(200);
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // Text sent in two writes is kept whole.
            using (var client = new TcpClient())
            {
                client.Connect(address, 11000);
                // Sends "deploy " in one write and "Store" in a second. Content must become
                // "deploy Store", so it keeps the whole text of the connection, not only the last
                // read.
                client.GetStream().Write(text, 0, 7);
                Thread.Sleep(200);
                client.GetStream().Write(Encoding.ASCII.GetBytes("Store"), 0, 5);
                for (int i = 0; AsynchronousSocketListener.Content != "deploy Store"; i++)
                {
                    Assert.True(i < 50, "the second write is missing: " + AsynchronousSocketListener.Content);
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void DrabeRenFactoryCreatesAnAppDomainAndUnloadsIt()
        {
            // The factory hooks assembly resolution of the domain that calls it, so it runs in a
            // domain of its own.
            AppDomain caller = AppDomain.CreateDomain("OpenItemCaller", null, new AppDomainSetup { ApplicationBase = EngineRun.BinDir });
            try
            {
                // The factory is created inside the caller domain and used through a proxy, so its
                // assembly hooks stay in that domain.
                var factory = (DrabeRenFactory)caller.CreateInstanceAndUnwrap(typeof(DrabeRenFactory).Assembly.FullName, typeof(DrabeRenFactory).FullName);
                Assert.True(factory.CreateAppDomain("DrabeRen"));
                AppDomain engineDomain = factory.LocalAppDomain;
                Assert.Equal("DrabeRen", engineDomain.FriendlyName);

                // Unloading clears LocalAppDomain, and the old domain throws on access. The second
                // call, with no domain left, must not throw.
                factory.DrabeRenUnload();
                Assert.Null(factory.LocalAppDomain);
                Assert.Throws<AppDomainUnloadedException>(() => engineDomain.FriendlyName);
                factory.DrabeRenUnload();
            }
            finally
            {
                // The caller domain is unloaded even if an assert fails, which also unloads the
                // engine domain it created.
                AppDomain.Unload(caller);
            }
        }
    }
}
