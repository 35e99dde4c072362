/*
 * Starts a server engine and a sandbox, then attaches an emulator process to it over a named pipe.
 * The engine's Main runs on its own thread. Meanwhile the caller connects to the pipe, launching
 * the emulator if nothing answers, and reads the emulator's process id. It then waits on an
 * AutoResetEvent that the SandboxStarted handler sets before sending the connect command. Emulator
 * exit or an unhandled sandbox exception terminates the engine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Threading;
using Pelredex;

namespace ConsoleServer
	{
	class Program
		{
		private static Pelredex.Monitor _serverEngine = null;
		/// <summary>
		/// Auto-reset, so a Set that happens before WaitOne stays signalled and is not lost.
		/// </summary>
		private static AutoResetEvent _wait = new AutoResetEvent(false);
		private static Process _emulatorProcess;

		static void Main(string[] args)
			{
		    // Any argument count other than three exits without a message.
		    if (args.Length != 3) 
                return;

            RunDrabeRen(args[0], args[1], args[2]);
			}

        public static void RunDrabeRen(string slnPath, string emulatorPath, string sandBoxName)
        {
			try
			{
				_serverEngine = new Pelredex.Monitor();

				// Handlers are attached before the worker thread starts, so the sandbox's first
				// events are seen.
				_serverEngine.ServerMessageRecieved += ServerEngine_ServerMessageRecieved;
				_serverEngine.MessageRecieved += serverEngine_MessageRecieved;
				_serverEngine.UnhandledExceptionCaught += serverEngine_UnhandledExceptionCaught;
				_serverEngine.SandboxStarted += _serverEngine_SandboxStarted;

                new Thread(() =>
				{
					_serverEngine.Main(new IPEndPoint(0, 5454), new IPEndPoint(0, 5445),slnPath, false);
				}).Start();
    
				_serverEngine.StartNewSandbox(sandBoxName);

				using (var clientStream = new NamedPipeClientStream(".", "PelredexEmulatorPipe", PipeDirection.InOut))
				{
					try
					{
						// An emulator that is already running answers within 100 ms; otherwise one
						// is launched below.
						clientStream.Connect(100);
					}
					catch (TimeoutException)
					{
						{
							Trace.TraceInformation("Emulator starting... " + DateTime.Now.ToLongTimeString());
                            Process.Start(emulatorPath, "-server 127.0.0.1:5454");
							// A second timeout reaches the outer TimeoutException catch, which
							// logs but does not terminate the engine.
							clientStream.Connect(60000);
						}
					}
					Trace.TraceInformation("Emulator started " + DateTime.Now.ToLongTimeString());
					var reader = new StreamReader(clientStream);
					// The first pipe line must be a process id. A null or non-numeric value makes
					// int.Parse throw, and the general catch then terminates the engine.
					var processID = reader.ReadLine();

					_emulatorProcess = Process.GetProcessById(int.Parse(processID));
					_emulatorProcess.EnableRaisingEvents = true;
					_emulatorProcess.Exited += _emulatorProcess_Exited;

					Trace.TraceInformation("Waiting for server " + DateTime.Now.ToLongTimeString());
					_wait.WaitOne();
					Trace.TraceInformation("Connecting emulator " + DateTime.Now.ToLongTimeString());

					var writer = new StreamWriter(clientStream);
					// Sent only after SandboxStarted has released the wait above.
					writer.WriteLine("-connect 0");
					writer.Flush();
				}
			}
			catch (TimeoutException t)
			{
				Trace.TraceInformation("Emulator timeouted: " + DateTime.Now.ToShortTimeString());
				Trace.TraceInformation("Timeout exception: "+t.ToString());
			}
			catch (Exception e)
			{
				Trace.TraceInformation("Exception: " + e.Message);
				Trace.TraceInformation("Stack: " + e.StackTrace);
				_serverEngine.Terminate();
			}
		}

		static void _emulatorProcess_Exited(object sender, EventArgs e)
		{
			_serverEngine.Terminate();
		}

		static void _serverEngine_SandboxStarted(string str)
		{
			_wait.Set();
		}

		static void serverEngine_UnhandledExceptionCaught(string sandboxname,Exception exception)
		{
			Trace.TraceInformation(exception.ToString());

			_serverEngine.Terminate();
		}

		static void serverEngine_MessageRecieved(string sandboxname, string message)
		{
			Trace.TraceInformation("["+sandboxname+"] "+ message);
		}

		private static void ServerEngine_ServerMessageRecieved(string message)
		{
			Trace.TraceInformation(message);
		}

		}
	}
