using System;
using System.Net;
using System.Threading;
using Pelredex;

namespace Pelredex.EngineHost
{
    /// <summary>
    /// Runs the engine as the engine manager (011) does, for the tests: the engine on 5454 and 5445
    /// with the main directory of the first argument, its log on the output, and one command a line
    /// on the input: new, reload, remove, running &lt;sandbox&gt;; start, stop &lt;certificate&gt;;
    /// watch &lt;period ms&gt; &lt;max size MB&gt;, given before the engine starts; run. The engine ends
    /// with the input.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var engine = new Monitor();
            engine.ServerMessageRecieved += message => Console.WriteLine(message);
            engine.MessageRecieved += (name, message) => Console.WriteLine("[" + name + "] " + message);
            engine.SandboxStarted += name => Console.WriteLine("Sandbox started: " + name);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ');
                switch (words[0])
                {
                    case "watch":
                        engine.CheckResourcesPeriod = int.Parse(words[1]);
                        engine.MaxSandboxSize = int.Parse(words[2]);
                        break;
                    case "run":
                        new Thread(() => engine.Main(new IPEndPoint(IPAddress.Any, 5454), new IPEndPoint(IPAddress.Any, 5445), args[0], false)).Start();
                        break;
                    case "new":
                        Console.WriteLine("New sandbox: " + engine.StartNewSandbox(words[1]));
                        break;
                    case "reload":
                        engine.ReloadSandbox(words[1]);
                        break;
                    case "remove":
                        engine.RemoveSandbox(words[1]);
                        break;
                    case "start":
                        engine.StartSandbox(uint.Parse(words[1]), SandboxType.Debug);
                        break;
                    case "stop":
                        engine.StopSandbox(uint.Parse(words[1]), SandboxType.Debug);
                        break;
                    case "running":
                        var sandbox = engine.GetSandbox(words[1]);
                        Console.WriteLine("Running " + words[1] + ": " + (sandbox != null && sandbox.Running));
                        break;
                }
            }
            engine.Terminate();
        }
    }
}
