/*
 * Hosts apps in sandboxed AppDomains grouped by certificate, accepts client connections over plain
 * TCP and TLS plus service connections on a second port, and routes each client to a sandbox.
 * Public methods and the socket callbacks only enqueue an Action; Main runs a single loop that
 * dequeues each Action and calls the matching handler, so most state changes happen in that loop.
 * Certificates with ids above 256 own a debug and a release sandbox. Ids 1 to 256 are given out to
 * named debug-only sandboxes. The server id, server key and app directory are saved to a config
 * file with BinaryFormatter and read back with the same field order.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Runtime.Remoting;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Runtime;
using System.Configuration;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Microsoft.WindowsAzure.Storage.Blob;

using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;

using Pelredex.Subcore;
using Pelredex.Commands;
using Pelredex.Logging;
using Pelredex.Exceptions;

namespace Pelredex
{
	/// <summary>
	/// Raised for messages that belong to one sandbox; the first argument is the sandbox name.
	/// </summary>
	internal delegate void MessageCallback(string name, string message);
	/// <summary>
	/// Receives the failing AppDomain's friendly name, or null when the exception escaped Main's
	/// own loop.
	/// </summary>
	internal delegate void UnhandledExceptionCallback(string name, Exception exeption);
	internal delegate void ServerMessageCallback(string message);

	/// <summary>
	/// Derives from MarshalByRefObject so sandbox domains can call back into it by reference rather
	/// than getting a copy.
	/// </summary>
	internal sealed class Monitor : MarshalByRefObject
	{
		/// <summary>
		/// XORed with a certificate id and a client id in CheckCertificate to produce the expected
		/// access key.
		/// </summary>
		private uint _seed = 32723984;

		/// <summary>
		/// Each value selects one branch of the switch in Main; the payload an Action carries
		/// depends on which value it has.
		/// </summary>
		private enum ActionType
		{
			CreateCertificate,
			RemoveCertificate,
			StartSandbox,
			StopSandbox,
			NewSandbox,
			RemoveSandbox,
			ReloadSandbox,

			NewClientConnection,
			ProcessClientConnection,

			NewServiceConnection,
			ProcessServiceConnection,

			Switch,
			Disconnected,

			SendData,
			Terminate,

			UpdateDirectory,

			RegisterApp,
			UnregisterApp,

			AddGlobalApp,
			RemoveGlobalApp,

			CheckResources,

			SandboxStarted,
		}

		/// <summary>
		/// Queued unit of work: Info carries an object payload and Number and Number2 carry ids
		/// whose meaning depends on Type. Uint ids are cast to int when queued and cast back when
		/// handled; in the default unchecked context the bit pattern survives both casts. The field
		/// order is not the same for every type: StartSandbox puts the certificate in Number, while
		/// Switch puts the app id in Number and the client id in Number2.
		/// </summary>
		private struct Action
		{
			internal readonly ActionType Type;
			internal readonly Object Info;
			internal readonly Int32 Number;
			internal readonly Int32 Number2;

			internal Action(ActionType type, Object info = null, Int32 num = 0, Int32 num2 = 0)
			{
				this.Type = type;
				this.Info = info;
				this.Number = num;
				this.Number2 = num2;
			}
		}

		/// <summary>
		/// Size of each client receive buffer; a login command that has not parsed by the time it
		/// fills this many bytes makes ReceiveClient drop the connection.
		/// </summary>
		private const int CLIENT_REQUEST_SIZE = 1024;

		/// <summary>
		/// Any thread may enqueue; only the loop in Main dequeues. It is replaced with an empty
		/// queue when Main shuts down.
		/// </summary>
		private ConcurrentQueue<Action> _actionQueue = new ConcurrentQueue<Action>();
		/// <summary>
		/// Keyed by sandbox name: "&lt;certId&gt;.Debug" and "&lt;certId&gt;.Release" for
		/// certificate sandboxes, and the lower-cased name for sandboxes from StartNewSandbox.
		/// Concurrent because caller threads read it and StartNewSandbox adds to it directly.
		/// </summary>
		private ConcurrentDictionary<String, Sandbox> _domainDictionary = new ConcurrentDictionary<string, Sandbox>();
		/// <summary>
		/// Maps global app ids (above 256) to the owning certificate, whose release sandbox serves
		/// them in TryConnectToSandbox.
		/// </summary>
		private Dictionary<uint, GlobalApp> _appIdDictionary = new Dictionary<uint, GlobalApp>();
		/// <summary>
		/// Ids 1 to 256 belong to named sandboxes made by CreateNewSandbox; higher ids come from
		/// CreateCertificate.
		/// </summary>
		private ConcurrentDictionary<uint, CertificateDescr> _certificateDictionary = new ConcurrentDictionary<uint, CertificateDescr>();
		/// <summary>
		/// Holds one live connection per client id; a new login for the same id closes and replaces
		/// the old entry.
		/// </summary>
		private Dictionary<uint, ConnDescr> _clientConnections = new Dictionary<uint, ConnDescr>();
		/// <summary>
		/// Auto-reset, so several enqueues between waits wake the loop once; none are lost because
		/// the loop keeps dequeuing until the queue is empty before it waits again.
		/// </summary>
		private AutoResetEvent _wait = new AutoResetEvent(false);
		private ConnDescrPool _connDescrPool = new ConnDescrPool(CLIENT_REQUEST_SIZE, 8);

        /// <summary>
        /// Root folder for every sandbox folder and the shared Library folder; set in Main.
        /// </summary>
        private String _mainDirectory;

        /// <summary>
        /// Reserved as a sandbox name because the same folder name holds libraries that every
        /// sandbox can read.
        /// </summary>
        private const string LibraryDirectory = "Library";
        /// <summary>
        /// SaveConfig writes to a temporary file first and then swaps it in under this name.
        /// </summary>
        private const string _configFileName = "pelredex.config";

		private TcpListener _clientPortListener;
		private BufferPool _clientBufferPool = new BufferPool(CLIENT_REQUEST_SIZE, 8);

		private TcpListener _servicePortListener;
		/// <summary>
		/// Six-byte buffers: a four-byte certificate id followed by a two-byte port, read by
		/// serviceRecieve_Completed.
		/// </summary>
		private BufferPool _servicePortBufferPool = new BufferPool(6, 8);

		/// <summary>
		/// Applied after ToLower, so only lower-case letters and digits are accepted.
		/// </summary>
		private Regex sandboxNameRegex = new Regex("^[0-9a-z]+$");

		/// <summary>
		/// Listens on the client port plus one; created only when an SSL certificate loads.
		/// </summary>
		private TcpListener _sslClientPortListener;

		private LogWriter _writer;
        private CloudLogger _logger;

		/// <summary>
		/// Hex text of the strong-name public key that LoadSandbox gives full trust in each sandbox
		/// domain.
		/// </summary>
		private static string protobufStringKey = "002400000480000094000000060200000024000052534131000400000100010009ed9caa457bfc205716c3d4e8b255a63ddf71c9e53b1b5f574ab6ffdba11e80ab4b50be9c46d43b75206280070ddba67bd4c830f93f0317504a76ba6a48243c36d2590695991164592767a7bbc4453b34694e31e20815a096e4483605139a32a76ec2fef196507487329c12047bf6a68bca8ee9354155f4d01daf6eec5ff6bc";
		/// <summary>
		/// Parsed two hex characters per byte, so a string of 2n characters yields n bytes.
		/// </summary>
		private static byte[] protobufKey = Enumerable.Range(0, protobufStringKey.Length / 2).Select(i => Convert.ToByte(protobufStringKey.Substring(i * 2, 2), 16)).ToArray();

        /// <summary>
        /// Set by the access center on first registration and sent back on later connections.
        /// </summary>
        internal string _serverKey;

        /// <summary>
        /// -1 means this server has no id yet; ConnectAccessCenter then asks the access center for
        /// one.
        /// </summary>
        internal int _serverId = -1;
        /// <summary>
        /// Version last received with UpdateDirectory; saved to the config and sent to the access
        /// center on reconnect.
        /// </summary>
        internal int _directoryVersion;
        internal Dictionary<int, AppVersion> _directory = new Dictionary<int, AppVersion>();

		private RandomNumberGenerator _random = RandomNumberGenerator.Create();

		/// <summary>
		/// Builds a session id from four random bytes, so any uint value can come out, including a
		/// repeat of an earlier one.
		/// </summary>
		private uint NextSessionId()
		{
			byte[] bytes = new byte[sizeof(uint)];
			this._random.GetBytes(bytes);
			return BitConverter.ToUInt32(bytes, 0);
		}

        /// <summary>
        /// Also passed to each sandbox's AppManager.Start.
        /// </summary>
        private bool _logFile;

        /// <summary>
        /// Path to a certificate file that Main opens with an empty password; if it fails to load,
        /// no TLS listener is started.
        /// </summary>
        internal String SslCertificate { get; set; }
		private X509Certificate _sslCertificate;

        /// <summary>
        /// Limit in megabytes on a sandbox folder; 0 or less turns the check off in LoadSandbox and
        /// CheckResources.
        /// </summary>
        internal int MaxSandboxSize { get; set; }

        /// <summary>
        /// Maximum ratio of processor time to elapsed time between two resource checks; 0 or less
        /// turns it off.
        /// </summary>
        internal double MaxProcessorRate { get; set; }

        /// <summary>
        /// Limit in megabytes on memory that survived collection in a sandbox domain; 0 or less
        /// turns it off.
        /// </summary>
        internal int MaxMemorySize { get; set; }

        /// <summary>
        /// Delay in milliseconds between resource checks; 0 or less means no checks are scheduled.
        /// </summary>
        internal int CheckResourcesPeriod { get; set; }

        internal String AccessCenter { get; set; }

        /// <summary>
        /// Set at the start of Main and cleared in its finally block; a second call to Main while
        /// it is set throws.
        /// </summary>
        internal bool IsServerRunning { get; private set; }

		internal event MessageCallback MessageRecieved;
		internal event UnhandledExceptionCallback UnhandledExceptionCaught;
		internal event ServerMessageCallback ServerMessageRecieved;

		/// <summary>
		/// Raised from the action loop when a SandboxStarted action is handled, with the sandbox
		/// name.
		/// </summary>
		internal event Action<String> SandboxStarted;

        /// <summary>
        /// The duplicate check here can pass for two calls before either one is handled. The
        /// handler checks again and also rejects ids of 256 or less.
        /// </summary>
        internal bool CreateCertificate(uint certId)
		{
			if (this._certificateDictionary.ContainsKey(certId))
				return false;

			this.AddAction(new Action(ActionType.CreateCertificate, null, (int)certId));

			return true;
		}

		/// <summary>
		/// The key is written to a file named key in both the debug and the release folder.
		/// </summary>
		internal bool CreateCertificate(uint certId, String key)
		{
			if (this._certificateDictionary.ContainsKey(certId))
				return false;

			this.AddAction(new Action(ActionType.CreateCertificate, key, (int)certId));

			return true;
		}

		/// <summary>
		/// Each of these wrappers skips the enqueue when the certificate is unknown now; the
		/// handler looks the certificate up again when it runs.
		/// </summary>
		internal void RemoveCertificate(uint certId)
		{
			if (!this._certificateDictionary.ContainsKey(certId))
				return;

			this.AddAction(new Action(ActionType.RemoveCertificate, null, (int)certId));
		}

		internal void StartSandbox(uint certId, SandboxType type)
		{
			if(!this._certificateDictionary.ContainsKey(certId))
				return;

			this.AddAction(new Action(ActionType.StartSandbox, null, (int)certId, (int)type));
		}

		internal void StopSandbox(uint certId, SandboxType type)
		{
			if (!this._certificateDictionary.ContainsKey(certId))
				return;

			this.AddAction(new Action(ActionType.StopSandbox, null, (int)certId, (int)type));
		}

		internal void ReloadSandbox(uint certId, SandboxType type)
		{
			if (!this._certificateDictionary.ContainsKey(certId))
				return;

			this.AddAction(new Action(ActionType.ReloadSandbox, null, (int)certId, (int)type));
		}

		/// <summary>
		/// Handled in the loop: an entry with Version -1 removes its app, any other replaces it,
		/// and the config is saved afterwards.
		/// </summary>
		internal void UpdateDirectory(List<AppVersion> changes, int version)
		{
			this.AddAction(new Action(ActionType.UpdateDirectory, changes, version));
		}

		/// <summary>
		/// The app id goes in Number and the certificate in Number2, the reverse of the
		/// certificate-first order of RegisterApp.
		/// </summary>
		internal void AddGlobalApp(int appId, int certificateId, String pelredexUID)
		{
			this.AddAction(new Action(ActionType.AddGlobalApp, pelredexUID, (int)appId, certificateId));
		}

		internal void RemoveGlobalApp(int appId)
		{
			this.AddAction(new Action(ActionType.RemoveGlobalApp, null, (int)appId));
		}

		internal int DirectoryVersion()
		{
			return _directoryVersion;
		}

        /// <summary>
        /// Validates and lower-cases the name, then reserves it with TryAdd before queuing, so a
        /// second call with the same name returns false at once. Example: "MyApp1" becomes "myapp1"
        /// and is accepted, "my-app" fails the regex, and "Library" becomes "library" and is
        /// refused.
        /// </summary>
        [System.Security.SecurityCritical]
		internal bool StartNewSandbox(String sandboxName)
		{
			if (sandboxName == null)
				throw new ArgumentNullException("Sandbox name is null");

			if (sandboxName.Length > 100)
			{
				this.LogWrite("Name is too long");
				return false;
			}

			sandboxName = sandboxName.ToLower();

			if (!this.sandboxNameRegex.IsMatch(sandboxName))
			{
				this.LogWrite("Name must consist of english letters and numbers");
				return false;
			}

			if (sandboxName == LibraryDirectory.ToLower())
			{
				this.LogWrite("\"Library\" is reserved name");
				return false;
			}

			Sandbox newSandbox = new Sandbox(this);
			if (this._domainDictionary.TryAdd(sandboxName, newSandbox))
			{
				this.AddAction(new Action(ActionType.NewSandbox, sandboxName));
				return true;
			}

			return false;
		}

		/// <summary>
		/// The name is not lower-cased here, so it must match the stored key exactly.
		/// </summary>
		internal void ReloadSandbox(String sandboxName)
		{
			if (sandboxName == null)
				throw new ArgumentNullException("Sandbox name is null");

			if (!this._domainDictionary.ContainsKey(sandboxName))
				throw new ArgumentException("No sandbox: " + sandboxName);

			this.AddAction(new Action(ActionType.ReloadSandbox, sandboxName));
		}

		internal void RemoveSandbox(String sandboxName)
		{
			if (sandboxName == null)
				throw new ArgumentNullException("Sandbox name is null");

			if (!this._domainDictionary.ContainsKey(sandboxName))
				throw new ArgumentException("No sandbox: " + sandboxName);

			this.AddAction(new Action(ActionType.RemoveSandbox, sandboxName));
		}

		internal IEnumerable<String> GetSandboxNames()
		{
			return this._domainDictionary.Keys;
		}

		internal Sandbox GetSandbox(String name)
		{
			Sandbox sandbox = null;
			this._domainDictionary.TryGetValue(name, out sandbox);

			return sandbox;
		}

		internal bool ContainsSandbox(String name)
		{
			return this._domainDictionary.ContainsKey(name);
		}
			
		internal void Terminate()
		{
			this.AddAction(new Action(ActionType.Terminate));
		}

		internal IList<uint> GetCerificates()
		{
			return this._certificateDictionary.Keys.ToList();
		}

		/// <summary>
		/// Returns null for an unknown certificate; otherwise returns whether the chosen sandbox is
		/// running.
		/// </summary>
		internal bool? GetStatus(uint certId, SandboxType type)
		{
			CertificateDescr descr = null;
			if (this._certificateDictionary.TryGetValue(certId, out descr))
			{
				if (type == SandboxType.Debug)
					return descr.DebugSandbox.Running;
				else
					return descr.ReleaseSandbox.Running;
			}

			return null;
		}

		internal bool Contains(uint certId)
		{
			return this._certificateDictionary.ContainsKey(certId);
		}

		/// <summary>
		/// Queued with the app id in Number and the client id in Number2.
		/// </summary>
		internal void Switch(uint clientId, uint appId)
		{
			this.AddAction(new Action(ActionType.Switch, null, (int)appId, (int)clientId));
		}

		/// <summary>
		/// The session id travels with the request so the loop can ignore a disconnect from a
		/// connection that has since been replaced.
		/// </summary>
		internal void Disconnected(uint clientId, uint sessionId)
		{
			this.AddAction(new Action(ActionType.Disconnected, null, (int)clientId, (int)sessionId));
		}

		/// <summary>
		/// The loop adds the app to the certificate's debug sandbox directory only if that id is
		/// not already listed.
		/// </summary>
		internal void RegisterApp(uint certId, ushort appId, String name)
		{
			this.AddAction(new Action(ActionType.RegisterApp, name, (int)certId, appId));
		}

		internal void UnregisterApp(uint certId, ushort appId)
		{
			this.AddAction(new Action(ActionType.UnregisterApp, null, (int)certId, appId));
		}

		internal void SandboxStart(String sandboxName)
		{
			this.AddAction(new Action(ActionType.SandboxStarted, sandboxName));
		}

        /// <summary>
        /// Registers with the access center over TCP. With no server id it sends -1 and expects
        /// back a 4-byte id, a 4-byte length and that many bytes of UTF-16 key, all from a single
        /// read of up to 128 bytes; it then saves the config. With an id it sends the id, the key
        /// length, the key bytes and the directory version, and expects one status byte.
        /// </summary>
        private async void ConnectAccessCenter(IPEndPoint point)
		{
            this.LogWrite("Enter ac connection");

            TcpClient client = null;
			try
			{
				client = new TcpClient();
                await client.ConnectAsync(point.Address, point.Port);
                NetworkStream stream = client.GetStream();

				if (this._serverId == -1)
				{
                    byte[] buffer = BitConverter.GetBytes(this._serverId);
                    await stream.WriteAsync(buffer, 0, buffer.Length);
					buffer = new byte[128];

                    int received = await stream.ReadAsync(buffer, 0, buffer.Length);
					// At least 8 bytes are needed for the id and length fields; the length must
					// also fit inside what was actually read.
					if (received >= 8)
					{
						this._serverId = BitConverter.ToInt32(buffer, 0);
						int size = BitConverter.ToInt32(buffer, 4);
						if (size < 0 || size > received - 8)
							return;
						this._serverKey = Encoding.Unicode.GetString(buffer, 8, size);

						this.SaveConfig();
					}
					else
						return;
				}
				else
				{
					// Outgoing layout is 4 bytes of id, 4 bytes of key length, the key bytes and 4
					// bytes of version, so the packet is 12 bytes plus the key's byte count.
					byte[] buffer = new byte[128];
					int offset = 0;
					System.Buffer.BlockCopy(BitConverter.GetBytes(this._serverId), 0, buffer, offset, sizeof(int));
					offset += sizeof(int);

					byte[] stringBuffer = Encoding.Unicode.GetBytes(this._serverKey);
					System.Buffer.BlockCopy(BitConverter.GetBytes(stringBuffer.Length), 0, buffer, offset, sizeof(int));
					offset += sizeof(int);

					System.Buffer.BlockCopy(stringBuffer, 0, buffer, offset, stringBuffer.Length);
					offset += stringBuffer.Length;

					System.Buffer.BlockCopy(BitConverter.GetBytes(this._directoryVersion), 0, buffer, offset, sizeof(int));
					offset += sizeof(int);

                    await stream.WriteAsync(buffer, 0, offset);

                    var status = await stream.ReadAsync(buffer, 0, 1);
					// No byte read means the peer closed the connection; a status of 255 means the
					// access center refused the registration.
					if(status == 0 || buffer[0] == 255)
					{
						this.LogWrite("Registration error");
						return;
					}
                }

                this.LogWrite("Registered");
			}
            catch (ObjectDisposedException)
			{
			}
			catch (IOException)
			{
			}
			catch (SocketException)
			{
			}
			catch (TaskCanceledException)
			{
				return;
			}
			finally
			{
                // Runs on every exit path, including the early returns, and closes the client if
                // it was created.
                this.LogWrite("Exit ac connection");
				if (client != null)
				{

					client.Close();
                    this.LogWrite("AC closed");
                }
			}
		}

        /// <summary>
        /// Reads the four values in the order SaveConfig writes them. A missing file leaves the
        /// defaults, such as server id -1. A read failure keeps whatever fields were read before it
        /// and ignores the rest.
        /// </summary>
        private void LoadConfig()
        {
            if (!File.Exists(_configFileName))
                return;

            BinaryFormatter formatter = new BinaryFormatter();
            using (FileStream configFile = File.OpenRead(_configFileName))
            {
                try
                {
                    this._serverId = (int)formatter.Deserialize(configFile);
                    this._serverKey = (string)formatter.Deserialize(configFile);
                    this._directoryVersion = (int)formatter.Deserialize(configFile);
                    foreach (AppVersion appVersion in (IEnumerable<AppVersion>)formatter.Deserialize(configFile))
                    {
                        this._directory[appVersion.AppId] = appVersion;
                    }
                }
                catch
                {
                }
            }
        }

		/// <summary>
		/// Serializes to a temporary file and then swaps it in. File.Replace keeps the previous
		/// config as a backup; on the first save there is nothing to replace, so the file is moved
		/// instead.
		/// </summary>
		internal void SaveConfig()
		{
            BinaryFormatter formatter = new BinaryFormatter();
		    using (FileStream configFile = File.Create("pelredex.config1"))
		    {
		        try
		        {
		            formatter.Serialize(configFile, this._serverId);
		            formatter.Serialize(configFile, this._serverKey);
		            formatter.Serialize(configFile, this._directoryVersion);
		            formatter.Serialize(configFile, this._directory.Values);
		        }
		        catch
		        {
		        }
		    }
			if (File.Exists(_configFileName))
                File.Replace("pelredex.config1", _configFileName, "pelredex.config.bac");
            else
                File.Move("pelredex.config1", _configFileName);
        }

		/// <summary>
		/// XOR undoes itself, so this holds exactly when accessKey ^ certificateId ^ clientId
		/// equals the seed.
		/// </summary>
		private bool CheckCertificate(uint certificateId, uint clientId, uint accessKey)
		{
			return (this._seed ^ certificateId ^ clientId) == accessKey;
		}

        /// <summary>
        /// Registers the certificate and both of its sandboxes in the dictionaries before loading
        /// them. It then creates their folders, writes the optional key file, loads each sandbox
        /// and gives the release sandbox its global apps. Unblock comes last, after all of that.
        /// </summary>
        [System.Security.SecurityCritical]
		private void CreateCertificate(Action action)
		{
			uint certId = (uint)(action.Number);
			String key = action.Info as String;

            this.LogWrite("Create certificate: " + certId.ToString());
			// Ids of 256 or less are rejected because CreateNewSandbox hands them out to named
			// sandboxes.
			if (this._certificateDictionary.ContainsKey(certId) || certId <= 256)
			{
                this.LogWrite("Certificate " + certId.ToString() + " cannot be created");
				return;
			}

			CertificateDescr descr = new CertificateDescr() { CertificateId = certId, Key = key };
			this._certificateDictionary[certId] = descr;

			Sandbox debugSandbox = new Sandbox(this);
			debugSandbox.SandboxType = SandboxType.Debug;
			debugSandbox.Name = certId.ToString() + ".Debug";
			debugSandbox.LogWrite = LogWrite;
			this._domainDictionary[debugSandbox.Name] = debugSandbox;
			descr.DebugSandbox = debugSandbox;

			Sandbox releaseSandbox = new Sandbox(this);
			releaseSandbox.SandboxType = SandboxType.Release;
			releaseSandbox.Name = certId.ToString() + ".Release";
			releaseSandbox.LogWrite = LogWrite;
			this._domainDictionary[releaseSandbox.Name] = releaseSandbox;
			descr.ReleaseSandbox = releaseSandbox;

			String debugDirectory = this._mainDirectory + @"\" + debugSandbox.Name + @"\";
			if (!Directory.Exists(debugDirectory))
				Directory.CreateDirectory(debugDirectory);

			String releaseDirectory = this._mainDirectory + @"\" + releaseSandbox.Name + @"\";
			if (!Directory.Exists(releaseDirectory))
				Directory.CreateDirectory(releaseDirectory);

			// A failure writing the key is only logged; both sandboxes still load.
			try
			{	
				if (key != null)
				{
					StreamWriter keyFile = new StreamWriter(new FileStream(debugDirectory + @"key", FileMode.Create));
					keyFile.WriteLine(key);
					keyFile.Close();

					keyFile = new StreamWriter(new FileStream(releaseDirectory + @"key", FileMode.Create));
					keyFile.WriteLine(key);
					keyFile.Close();
				}
			}
			catch(Exception exception)
			{
				this.LogWrite("Exception in creating key file: " + exception.ToString());
			}

			this.LoadSandbox(debugSandbox);
			this.LoadSandbox(releaseSandbox);

			// A proxy created by a new domain knows no global apps, so those already registered
			// for this certificate are pushed to it here.
			this.LoadGlobalApps(descr);

			debugSandbox.Unblock();
			releaseSandbox.Unblock();
		}

		/// <summary>
		/// Async void, so the loop moves on to the next action while the unloads run on pool
		/// threads. Both sandboxes get DeleteFlag first, so if another handler holds one of them,
		/// that handler calls RemoveSandbox when it finishes. Names are removed only for sandboxes
		/// this call managed to Block. The certificate entry is dropped after both unloads are
		/// awaited.
		/// </summary>
		private async void RemoveCertificate(Action action)
		{
            uint certId = (uint)action.Number;
			Sandbox sandbox;
			CertificateDescr descr;

			if (this._certificateDictionary.ContainsKey(certId))
			{
                // Ids of 256 or less are named sandboxes; RemoveSandbox already unloads those, so
                // only the certificate entry is dropped here.
                if (certId <= 256)
                {
				    this._certificateDictionary.TryRemove(certId, out descr);
                    return;
                }

                descr = this._certificateDictionary[certId];

				descr.DebugSandbox.DeleteFlag = true;
				descr.ReleaseSandbox.DeleteFlag = true;

				Task debugTask = null;
				Task releaseTask = null;

				if (descr.DebugSandbox.Block())
				{
					debugTask = Task.Run(delegate ()
					{
						this.UnloadSandbox(descr.DebugSandbox);
					});
				}

				if (descr.ReleaseSandbox.Block())
				{
					releaseTask = Task.Run(delegate ()
					{
						this.UnloadSandbox(descr.ReleaseSandbox);
					});
				}

				if (debugTask != null)
				{
					await debugTask;
					this._domainDictionary.TryRemove(descr.DebugSandbox.Name, out sandbox);
				}

				if (releaseTask != null)
				{
					await releaseTask;
					this._domainDictionary.TryRemove(descr.ReleaseSandbox.Name, out sandbox);
				}

				this._certificateDictionary.TryRemove(certId, out descr);
			}
		}

		/// <summary>
		/// Does nothing if the sandbox is already running or another operation holds its block. The
		/// name is put back into the dictionary because StopSandbox removes it.
		/// </summary>
		private void StartSandbox(Action action)
		{
			uint certId = (uint)action.Number;
			SandboxType type = (SandboxType)action.Number2;
			CertificateDescr descr;

			if (!this._certificateDictionary.TryGetValue(certId, out descr))
				return;

			Sandbox sandbox = descr.GetSandbox(type);

			if (sandbox.Running || !sandbox.Block())
				return;

			this.LoadSandbox(sandbox);

			this._domainDictionary[sandbox.Name] = sandbox;

			sandbox.Unblock();

			// DeleteFlag may have been set by a removal that ran while this sandbox was blocked;
			// the removal is finished here.
			if (sandbox.DeleteFlag)
				this.RemoveSandbox(sandbox.Name);
		}

		/// <summary>
		/// Unloads on a pool thread and then removes the name so lookups by name fail. The
		/// certificate entry stays, so StartSandbox can load the sandbox again later.
		/// </summary>
		private async void StopSandbox(Action action)
		{
			uint certId = (uint)action.Number;
			SandboxType type = (SandboxType)action.Number2;
			CertificateDescr descr;

			if (!this._certificateDictionary.TryGetValue(certId, out descr))
				return;

			Sandbox sandbox = descr.GetSandbox(type);

			if (!sandbox.Running || !sandbox.Block())
				return;

			await Task.Run(delegate ()
			{
				this.UnloadSandbox(sandbox);
			});

			Sandbox removedSandbox;
			this._domainDictionary.TryRemove(sandbox.Name, out removedSandbox);

			sandbox.Unblock();

			if (sandbox.DeleteFlag)
				this.RemoveSandbox(sandbox.Name);
		}

        /// <summary>
        /// Finishes a sandbox reserved by StartNewSandbox by giving it the lowest free id from 1 to
        /// 256. Example: if ids 1 and 2 are taken, it gets 3. If all 256 are taken, id reaches 257
        /// and the reserved name is released. Only a debug sandbox is created for these ids.
        /// </summary>
        [System.Security.SecurityCritical]
		private void CreateNewSandbox(Action action)
		{	
			String name = action.Info as String;
			Sandbox sandbox;

			if (!this._domainDictionary.TryGetValue(name, out sandbox))
				return;

			sandbox.Name = name;
			sandbox.SandboxType = SandboxType.Debug;
			sandbox.LogWrite = this.LogWrite;

			uint id =  1;
			while (this._certificateDictionary.ContainsKey(id) && id <= 256)
				id++;

			if (id > 256)
			{
				sandbox.Unblock();
				this._domainDictionary.TryRemove(name, out sandbox);
				return;
			}

			CertificateDescr descr = new CertificateDescr() { DebugSandbox = sandbox, CertificateId = id };
			this._certificateDictionary[id] = descr;

			this.LogWrite("Sandbox \"" + name + "\" registered: " + id.ToString());

			String directory = this._mainDirectory + @"\" + name + @"\";
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			this.LoadSandbox(sandbox);

			sandbox.Unblock();

			if (sandbox.DeleteFlag)
				this.RemoveSandbox(sandbox.Name);
		}

        /// <summary>
        /// Accepts either a sandbox name in Info or a certificate id and type in Number and
        /// Number2. The unload here runs on the loop thread, unlike StopSandbox and RemoveSandbox.
        /// A sandbox that was not running is simply loaded.
        /// </summary>
        private async void ReloadSandbox(Action action)
		{
			this.LogWrite("Reload");
			String name = null;
			uint certificateId = 0;
            bool isReleaseSandbox = false;

            Sandbox sandbox = null;
			if (((name = action.Info as String) != null))
			{
				if (!this._domainDictionary.TryGetValue(name, out sandbox))
					return;
                certificateId = sandbox.CertificateDescr.CertificateId;
            }
			else
			{
				certificateId = (uint)action.Number;
				SandboxType type = (SandboxType)action.Number2;
				CertificateDescr descr;
				if (!this._certificateDictionary.TryGetValue(certificateId, out descr))
					return;

				sandbox = descr.GetSandbox(type);
                name = sandbox.Name;
			}

            isReleaseSandbox = sandbox.SandboxType == SandboxType.Release;

			if (!sandbox.Block())
				return;

			if(sandbox.Running)
			{
				sandbox.Running = false;
			    // lastReloading is set by LoadSandbox. A reload within five minutes of the last
			    // load counts as short; a longer gap resets the count to zero.
			    var current = DateTime.Now;
			    var period = TimeSpan.FromTicks(current.Ticks - sandbox.lastReloading);
                if(period.TotalMinutes < 5)
			        sandbox.ShortReloadingCount++;
			    else
			        sandbox.ShortReloadingCount = 0;

				this.UnloadSandbox(sandbox);

				// After five short reloads in a row, the sandbox is marked deleted and dropped
				// instead of being loaded again.
				if(sandbox.ShortReloadingCount >= 5)
				{
					sandbox.DeleteFlag = true;
					sandbox.ShortReloadingCount = 0;
					this.LogWrite("Sandbox \"" + name + "\" cannot be loaded");
					this.LogWrite(sandbox.Name, "Cannot be loaded because there were several unsuccessful attempts to load");
					this._domainDictionary.TryRemove(name, out sandbox);
					return;
				}
			}

			if(!sandbox.DeleteFlag)
			{
				this.LoadSandbox(sandbox);
			    // A release sandbox gets a new domain whose proxy has no global apps, so they are
			    // pushed again.
			    if (isReleaseSandbox)
			    {
			        var descr = this._certificateDictionary[certificateId];
			        this.LoadGlobalApps(descr);
			    }

				sandbox.Unblock();

				if (sandbox.DeleteFlag)
					this.RemoveSandbox(name);
			}
			else
				this._domainDictionary.TryRemove(name, out sandbox);
		}

		/// <summary>
		/// Does nothing when the release sandbox has no proxy, which is the case when LoadSandbox
		/// found an empty App folder or hit the size limit.
		/// </summary>
		private void LoadGlobalApps(CertificateDescr descr)
		{
			if (descr.ReleaseSandbox.Proxy != null)
			{
				foreach (var globalApp in descr.GlobalApps.Values)
				{
					descr.ReleaseSandbox.Proxy.AddGlobalApp((uint)globalApp.AppId, globalApp.PelredexUID);
				}
			}
		}

		/// <summary>
		/// For a named sandbox (id 256 or less) the certificate entry is queued for removal first.
		/// DeleteFlag is set before Block. If Block fails, the handler that holds the sandbox sees
		/// the flag and calls RemoveSandbox again once it is done.
		/// </summary>
		private async void RemoveSandbox(Action action)
		{
			Sandbox sandbox;
			String name = action.Info as String;

			if (this._domainDictionary.TryGetValue(name, out sandbox))
			{
				if(sandbox.CertificateDescr.CertificateId <= 256)
					this.RemoveCertificate(sandbox.CertificateDescr.CertificateId);
				sandbox.DeleteFlag = true;
				if (sandbox.Block())
				{
					await Task.Run(delegate ()
					{
						this.UnloadSandbox(sandbox);
					});

					this._domainDictionary.TryRemove(name, out sandbox); 

					this.LogWrite("Sandbox \"" + name + "\" removed");
				}
			}
		}

		/// <summary>
		/// Creates a new AppDomain for the sandbox with limited permissions and starts its
		/// AppManager in it. The size check shifts bytes right by 20 to get megabytes: 52,428,800
		/// bytes gives 50. With a limit of 50 that counts as too large, because this check uses
		/// &gt;= while CheckResources uses &gt;.
		/// </summary>
		[SecuritySafeCritical]
		private void LoadSandbox(Sandbox sandbox)
		{
			String sandboxDirectory = this._mainDirectory + "\\" + sandbox.Name;
			sandbox.SandboxFolder = sandboxDirectory;

			long size = (GetDirectorySize(new DirectoryInfo(sandboxDirectory)) >> 20);

			if (this.MaxSandboxSize > 0 && size >= this.MaxSandboxSize)
			{
				this.LogWrite(sandbox.Name, "Unable load because sandbox size is " + size.ToString() + " MB, and limit is " + this.MaxSandboxSize.ToString() + " MB");
				this.LogWrite("Unable load sandbox: " + sandbox.Name + "; sandbox size: " + size.ToString());
				Sandbox unloadSandbox;
				this._domainDictionary.TryRemove(sandbox.Name, out unloadSandbox);
				return;
			}

			// Data is the sandbox's writable folder, App holds its code and is read-only, and
			// Library is shared read-only by every sandbox.
			String workDirectory = this._mainDirectory + "\\" + sandbox.Name + "\\Data\\";
			String errorDirectory = this._mainDirectory + "\\" + sandbox.Name + "\\App\\";
		    String libraryDirectory = this._mainDirectory + "\\Library\\";

			if (!Directory.Exists(workDirectory))
				Directory.CreateDirectory(workDirectory);

			if (!Directory.Exists(errorDirectory))
				Directory.CreateDirectory(errorDirectory);

		    if (!Directory.Exists(libraryDirectory))
		        Directory.CreateDirectory(libraryDirectory);

            sandbox.BackProxy.DataDirectory = workDirectory;
			sandbox.BackProxy.AppDirectory = errorDirectory;
		    sandbox.BackProxy.LibraryDirectory = libraryDirectory;

			sandbox.BackProxy.StartWatch();

			// Cleared because apps register themselves again through RegisterApp once the new
			// domain runs.
			sandbox.LocalDirectory.Clear();

			// With no files in App there is nothing to run; the method returns before creating a
			// domain or setting Running.
			if (Directory.GetFiles(errorDirectory).Length == 0)
				return;

			// File access is limited to the three folders above. Execution and remoting
			// configuration are granted, web, reflection and socket access are unrestricted, and
			// the registry is denied.
			PermissionSet permissions = new PermissionSet(PermissionState.None);
			FileIOPermission fileIOPermission = new FileIOPermission(PermissionState.None);

			String executingAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().Location;

			fileIOPermission.AddPathList(FileIOPermissionAccess.AllAccess, workDirectory);
	        fileIOPermission.AddPathList(FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery, errorDirectory);
		    fileIOPermission.AddPathList(FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery, libraryDirectory);

			SecurityPermission securityPermission = new SecurityPermission(
				SecurityPermissionFlag.Execution |
				SecurityPermissionFlag.RemotingConfiguration);

			WebPermission webPermission = new WebPermission(PermissionState.Unrestricted);

			ReflectionPermission reflectionPermission = new ReflectionPermission(PermissionState.Unrestricted);

			SocketPermission socketPermission = new SocketPermission(PermissionState.Unrestricted);

			RegistryPermission registryPermission = new RegistryPermission(PermissionState.None);

			permissions.AddPermission(registryPermission);
			permissions.AddPermission(fileIOPermission);
			permissions.AddPermission(securityPermission);
			permissions.AddPermission(webPermission);
			permissions.AddPermission(reflectionPermission);
			permissions.AddPermission(socketPermission);

			// The application base is the folder that holds this assembly, found by cutting the
			// path at its last separator.
			String appBase = Assembly.GetExecutingAssembly().Location;
			var lastSlash = appBase.LastIndexOf(Path.DirectorySeparatorChar);
			appBase = appBase.Substring(0, lastSlash);
			AppDomainSetup setup = new AppDomainSetup
			{
				ShadowCopyFiles = "true",
				ApplicationBase = appBase,
			};
			AssemblyName executingAssembly = Assembly.GetExecutingAssembly().GetName();
			StrongName strongName = new StrongName(new StrongNamePublicKeyBlob(executingAssembly.GetPublicKey()),
				executingAssembly.Name, executingAssembly.Version);

			StrongName protobufStrongName = new StrongName(new StrongNamePublicKeyBlob(protobufKey),
				"protobuf-net", new Version(2, 0, 0, 668));

			// Zero makes CheckResources skip the processor-rate test on its first pass after a
			// load.
			sandbox.LastProcessorTime = TimeSpan.Zero;
			sandbox.Domain = AppDomain.CreateDomain(sandbox.Name, null, setup, permissions, new StrongName[] {strongName, protobufStrongName});
			sandbox.Proxy = (AppManager)sandbox.Domain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(AppManager).FullName);
			sandbox.Proxy.Start(sandbox.BackProxy, this._logFile, sandbox.SandboxType == SandboxType.Release);
            // Read by ReloadSandbox for its five-minute short-reload rule.
            sandbox.lastReloading = DateTime.Now.Ticks;

            sandbox.Running = true;
        }

        /// <summary>
        /// Adds up file sizes in the folder and all its subfolders recursively;
        /// DirectoryInfo.GetFiles throws if the folder does not exist.
        /// </summary>
        private long GetDirectorySize(DirectoryInfo dir)
        {
            return dir.GetFiles().Sum(file => file.Length) + dir.GetDirectories().Sum(directory => GetDirectorySize(directory));
        }
        
        /// <summary>
        /// Running is cleared first so TryConnectToSandbox refuses new clients during the unload. A
        /// sandbox with no proxy never got a domain, so only the watch is stopped. After the proxy
        /// is told to terminate there is a 100 ms pause, then AppDomain.Unload is tried up to three
        /// times. The loop ends at the first success, when success is set to false.
        /// </summary>
        [SecuritySafeCritical]
		private void UnloadSandbox(Sandbox sandbox)
		{
			this.LogWrite("Unloading sandbox: " + sandbox.Name);

			sandbox.Running = false;

			sandbox.BackProxy.StopWatch();

			if (sandbox.Proxy == null)
				return;

			sandbox.Proxy.TerminateSandbox();
			sandbox.Proxy = null;

			Thread.Sleep(100);

			int count = 0;
			bool success = true;
			while (success && count < 3)
			{
				try
				{
					AppDomain.Unload(sandbox.Domain);
					success = false;
				}
				catch (Exception exception)
				{
					this.LogWrite("Exception: " + exception.ToString());
				}

				count++;
			}

			this.LogWrite("Sandbox unloaded: " + sandbox.Name); 

			if (count == 20)
				Environment.Exit(-1);
		}

		/// <summary>
		/// A sandbox domain's friendly name is its sandbox name, as passed to CreateDomain in
		/// LoadSandbox, so a reload can be queued by that name. Exceptions in the default domain
		/// are only logged.
		/// </summary>
		internal void Domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if ((sender as AppDomain).IsDefaultAppDomain())
			{
				this.LogWrite("Unhandled exception in default app domain: " + e.ExceptionObject.ToString());
			}
			else
			{
				this.LogWrite("Unhandled exception in \"" + (sender as AppDomain).FriendlyName + "\": " + e.ExceptionObject.ToString());
				String name = (sender as AppDomain).FriendlyName;
				Exception exception = e.ExceptionObject as Exception;

				var callback = this.UnhandledExceptionCaught;
				if (callback != null)
				{
					callback(name, exception);
				}

				this.AddAction(new Action(ActionType.ReloadSandbox, name));
			}
		}

        /// <summary>
        /// One pass over all sandboxes that stops at the first one over a limit; the finally block
        /// still schedules the next pass. Stop and reload requests go through the public methods,
        /// so they run later as queued actions. GC.Collect runs first so that the survived-memory
        /// figures reflect a collection that has just happened.
        /// </summary>
        [SecuritySafeCritical]
        private void CheckResources(Action action)
		{
			try
			{
				DateTime start = DateTime.Now;
				GC.Collect();
				foreach (Sandbox sandbox in this._domainDictionary.Values)
				{
					if (this.MaxSandboxSize > 0 && sandbox.SandboxFolder != null)
					{
						int sandboxSize = (int)(this.GetDirectorySize(new DirectoryInfo(sandbox.SandboxFolder)) >> 20);

						if(sandboxSize > this.MaxSandboxSize)
						{
							this.StopSandbox(sandbox.CertificateDescr.CertificateId, sandbox.SandboxType);
							this.LogWrite("Check resources in " + sandbox.Name + ": sandbox size " + sandboxSize.ToString() + " MB");
							this.LogWrite(sandbox.Name, "Stopped because sandbox size is " + sandboxSize.ToString() + " MB, and limit is " + this.MaxSandboxSize.ToString() + " MB");
							return;
						}
					}

					if (sandbox.Domain != null)
					{
						if (this.MaxProcessorRate > 0)
						{
							if (sandbox.LastProcessorTime > TimeSpan.Zero)
							{
								// Processor time used since the last check, divided by the wall
								// time between checks. Example: 1,500 ms of processor time over
								// 3,000 ms gives a rate of 0.5, which triggers a reload when
								// MaxProcessorRate is 0.4.
								TimeSpan usage = sandbox.Domain.MonitoringTotalProcessorTime - sandbox.LastProcessorTime;
								TimeSpan timeElapsed = DateTime.Now - sandbox.LastCheck;

								double rate = usage.TotalMilliseconds / timeElapsed.TotalMilliseconds;

								if (rate > this.MaxProcessorRate)
								{
									this.ReloadSandbox(sandbox.CertificateDescr.CertificateId, sandbox.SandboxType);
									this.LogWrite("Check resources in " + sandbox.Name + ": processor rate " + rate.ToString());
									this.LogWrite(sandbox.Name, "Reloaded because sanbox uses too much processor time");
									return;
								}
							}

							sandbox.LastCheck = DateTime.Now;
							sandbox.LastProcessorTime = sandbox.Domain.MonitoringTotalProcessorTime;
						}

						if (this.MaxMemorySize > 0)
						{
							long memorySize = sandbox.Domain.MonitoringSurvivedMemorySize >> 20;

							if (memorySize > this.MaxMemorySize)
							{
								this.ReloadSandbox(sandbox.CertificateDescr.CertificateId, sandbox.SandboxType);
								this.LogWrite("Check resources in " + sandbox.Name + ": memory size " + memorySize.ToString() + " MB");
								this.LogWrite(sandbox.Name, "Reloaded because sanbox uses too much memory size: " + memorySize.ToString() + " MB; limit: " + this.MaxMemorySize.ToString() + " MB");
								return;
							}
						}
					}
				}

				TimeSpan elapsed = DateTime.Now - start;
				this.LogWrite("Check time: " + elapsed.TotalMilliseconds.ToString());
			}
			catch(Exception exeption)
			{
				this.LogWrite("Exception in checking resources: " + exeption.ToString());
			}
			finally
			{
				this.CheckResources();
			}
		}

        /// <summary>
        /// Waits the period and then queues the next pass, so the period is counted from the end of
        /// the previous pass.
        /// </summary>
        private async void CheckResources()
		{
            await Task.Delay(this.CheckResourcesPeriod);

			this.AddAction(new Action(ActionType.CheckResources));
		}

		/// <summary>
		/// Handles the first command parsed by ReceiveClient, which must be a login request. A
		/// client id not yet known gets a new session and is registered. A known id arriving on a
		/// new connection gets a session id that differs from the old one, and the old connection
		/// is closed and replaced. A login on a connection that is already registered keeps its
		/// session.
		/// </summary>
		private void ProcessConnection(Action action)
		{
			ConnDescr descr = (ConnDescr)action.Info;

			LoginCommand loginCommand = descr.Command as LoginCommand;
            if (loginCommand != null)
            {
                descr.ClientId = loginCommand.ClientId;

                if (loginCommand.Type == LoginCommandType.LoginReq)
                {
                    if (!this._clientConnections.ContainsKey(descr.ClientId))
                    {
                        descr.SessionId = this.NextSessionId();
                        this._clientConnections.Add(descr.ClientId, descr);
                        descr.IsNew = false;
                    }
                    else if (descr.IsNew)
                    {
                        descr.SessionId = this.NextSessionId();
                        while (descr.SessionId == this._clientConnections[descr.ClientId].SessionId)
                        {
                            descr.SessionId = this.NextSessionId();
                        }
                        this._clientConnections[descr.ClientId].Close();
                        this._clientConnections[descr.ClientId] = descr;
                        descr.IsNew = false;
                    }

                    ConnectionErrors errors = ConnectionErrors.Success;

                    this.LogWrite("Certificate: " + loginCommand.CertificateId.ToString());
                    // Certificate id 0 means the client has none. An unknown non-zero id adds
                    // WrongCertificate but processing continues, so the client can still reach
                    // global apps.
                    if (loginCommand.CertificateId != 0)
                        if (this._certificateDictionary.ContainsKey(loginCommand.CertificateId))
                            descr.CertificateId = loginCommand.CertificateId;
                        else
                        {
                            errors |= ConnectionErrors.WrongCertificate;
                            this.LogWrite("Wrong certificate: " + loginCommand.CertificateId.ToString());
                        }

                    descr.ClientInfo = new ClientInfo(loginCommand.ScreenSize, loginCommand.UIModel,
                        loginCommand.UIColorScheme, loginCommand.PhoneType, loginCommand.Locale,
                        loginCommand.TimeOffset, loginCommand.PhoneKey, loginCommand.DpiX, loginCommand.DpiY);
                    this.TryConnectToSandbox(descr, loginCommand.AppId, loginCommand, true, errors);
                    // The command is cleared and its login object released once the connection
                    // attempt has been started.
                    descr.Command = null;
                }
                else
                {
                    this.LogWrite("Wrong login command: " + loginCommand.Type.ToString());
                    // Only a connection already in _clientConnections needs removing; a new one
                    // was never added.
                    if (!descr.IsNew)
                    {
                        this._clientConnections.Remove(descr.ClientId);
                    }
                    descr.Close();
                }
                loginCommand.Release();
            }
            else
            {
                this.LogWrite("Wrong connection command");
                if (!descr.IsNew)
                {
                    this._clientConnections.Remove(descr.ClientId);
                }
                descr.Close();
            }
        }

		/// <summary>
		/// Moves an existing client connection to another app. No login reply is sent unless the
		/// attempt fails.
		/// </summary>
		private void ProcessSwitchConnection(Action action)
		{
			uint appId = (uint)action.Number;
			uint clientId = (uint)action.Number2;
			ConnDescr descr;

			if(!_clientConnections.TryGetValue(clientId, out descr))
				return;

			this.TryConnectToSandbox(descr, appId, null, false, ConnectionErrors.Success);
		}
        
        /// <summary>
        /// App ids of 256 or less are looked up in the client certificate's debug sandbox
        /// directory, which needs a certificate. Higher ids are global apps served by the owning
        /// certificate's release sandbox. A login reply carrying the error flags is sent on the
        /// first connection or after any error. On the first connection it also carries the
        /// sandbox's app list.
        /// </summary>
        private async void TryConnectToSandbox(ConnDescr cd, uint appId, LoginCommand loginCommand, bool firstConnection, ConnectionErrors errors)
		{
			Sandbox sandbox = null;

            if (appId <= 256)
		    {
		        if (cd.CertificateId == 0)
		        {
                    errors |= ConnectionErrors.WrongAppId;
					this.LogWrite("Wrong app id: " + appId.ToString());
                }
		        else
		        {
                    sandbox = this._certificateDictionary[cd.CertificateId].DebugSandbox;
		            if (sandbox == null)
		            {
		                errors |= ConnectionErrors.ServerError;
                        this.LogWrite("Sandbox is null");
                    }
		            else if (!sandbox.LocalDirectory.ContainsKey(appId))
		            {
                        errors |= ConnectionErrors.WrongAppId;
						this.LogWrite("Wrong app id: " + appId.ToString());
					}
		        }
		    }
		    else
		    {
                GlobalApp app;
                if (!this._appIdDictionary.TryGetValue(appId, out app))
		        {
                    errors |= ConnectionErrors.WrongAppId;
                    this.LogWrite("Wrong app id: " + appId.ToString());
                }
		        else
                    sandbox = app.Cert.ReleaseSandbox;
		    }

            if (sandbox != null && !sandbox.Running)
            {
                errors |= ConnectionErrors.ServerError;
                this.LogWrite("Sandbox is not running");
            }

		    if (firstConnection || errors != ConnectionErrors.Success)
		    {
		        var m = PelredexBinaryMessage.GetInstance(CommandCode.KCmdLogin, cd.ClientId, 0);
		        m.Down(CommandCode.KCmdLoginRes);
		        m.Add8((byte) errors);
		        if (firstConnection && cd.CertificateId != 0 && sandbox != null)
		        {
		            // Directory section: a zero, then the app count, then for each app its id, a
		            // zero and its name.
		            m.StartNewSection(CommandCode.KCmdDirectory);
		            m.Add32(0);
		            m.Add16((ushort)sandbox.LocalDirectory.Count);
                    foreach (var appref in sandbox.LocalDirectory.Values)
		            {
		                m.Add16(appref.AppId);
		                m.Add32(0);
		                m.AddString(appref.AppName);
		            }
		        }
		        m.FinalizeMessage();
		        await cd.Stream.WriteAsync(m.Buffer, 0, m.CommandSize);
                m.Realese();
		    }
		    // On failure the stream goes back to ReceiveClient so the client can send another
		    // command on the same connection.
		    if (errors.HasFlag(ConnectionErrors.WrongAppId) || errors.HasFlag(ConnectionErrors.ServerError))
		        this.ReceiveClient(new Action(ActionType.NewClientConnection, cd));
		    else
		    {
		        // True only when the client's certificate owns the target sandbox.
		        bool newSession = cd.CertificateId != 0 && cd.CertificateId == sandbox.CertificateDescr.CertificateId;
		        NSPort port = new NSPort(cd.Stream);
		        // If the sandbox has no proxy, the port is closed and nothing is handed over.
		        if (sandbox.Proxy != null)
		        {
		            sandbox.Proxy.NewClientConnection(port, cd.ClientId, cd.SessionId, appId, cd.ClientInfo, newSession);
		            cd.Port = port;
		        }
		        else
		            port.Close();
		    }
		}

		/// <summary>
		/// Each accepted socket is wrapped in a NetworkStream that owns it and queued for the loop.
		/// The loop exits on the ObjectDisposedException it catches.
		/// </summary>
		private async void tcpClientAccepting()
		{
		    try
		    {
		        while (true)
		        {
		            ActionType type = ActionType.NewClientConnection;

		            Socket socket = await this._clientPortListener.AcceptSocketAsync();

		            this.AddAction(new Action(type, new NetworkStream(socket, true)));
		        }
		    }
		    catch (ObjectDisposedException)
		    {
		    }
		}

		private async void sslClientAccepting()
		{
			try
			{
				while (true)
				{
					Socket socket = await this._sslClientPortListener.AcceptSocketAsync();

					// Not awaited, so a slow handshake does not hold up further accepts.
					this.EstablishSSL(new NetworkStream(socket, true));
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// Server-side TLS 1.0 to 1.2 with no client certificate. The stream is queued only after a
		/// successful handshake; on failure the underlying network stream is closed.
		/// </summary>
		private async void EstablishSSL(NetworkStream networkStream)
		{
			try
			{
				SslStream sslStream = new SslStream(networkStream);

				await sslStream.AuthenticateAsServerAsync(this._sslCertificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);

				this.AddAction(new Action(ActionType.NewClientConnection, sslStream));
			}
			catch (Exception exception)
			{
				this.LogWrite("SSL exception: " + exception.ToString());
				networkStream.Close();
			}
		}

        /// <summary>
        /// Sandbox-scoped messages go to the MessageRecieved event and the cloud logger, but not to
        /// the local log file.
        /// </summary>
        [System.Security.SecuritySafeCritical]
		private void LogWrite(String name, String message)
		{
            if (this.MessageRecieved != null)
            {
                this.MessageRecieved(name, message);
            }
            if (this._logger != null)
            {
                this._logger.SendMessage(new LogEntity(this._serverId.ToString(), name, message, MessageType.SandboxMessage));
            }
        }

        /// <summary>
        /// Server messages go to the ServerMessageRecieved event, the local log file when one is
        /// open, and the cloud logger.
        /// </summary>
        [System.Security.SecuritySafeCritical]
		internal void LogWrite(String message)
		{
            if (this.ServerMessageRecieved != null)
            {
                this.ServerMessageRecieved(message);
            }

			if (this._writer != null)
			{
				this._writer.Add(message);
			}

            if(this._logger != null)
            {
                this._logger.SendMessage(new LogEntity(this._serverId.ToString(), "", message, MessageType.ServerMessage));
            }
        }

        /// <summary>
        /// Uses the "StorageConnectionString" entry from the application configuration and writes
        /// to a table named "logs", creating it if needed.
        /// </summary>
        [System.Security.SecuritySafeCritical]
		private void CreateLogger()
		{
			ConnectionStringSettings connectionString = ConfigurationManager.ConnectionStrings["StorageConnectionString"];
			if (connectionString != null)
			{
				CloudStorageAccount storageAccount = CloudStorageAccount.Parse(connectionString.ConnectionString);
				CloudTableClient tableClient = storageAccount.CreateCloudTableClient();
				CloudTable table = tableClient.GetTableReference("logs");
				table.CreateIfNotExists();
				this._logger = new CloudLogger(table);
			}
			else
			{
				this.LogWrite("Cannot find connection string");
			}
		}

		/// <summary>
		/// Enqueue must come before Set. If the loop woke, found the queue empty and waited again
		/// before the item arrived, the auto-reset signal would already be used up.
		/// </summary>
		private void AddAction(Action action)
		{
			this._actionQueue.Enqueue(action);
			this._wait.Set();
		}

		/// <summary>
		/// Info is either a new Stream, which gets a descriptor from the pool, or a ConnDescr
		/// returned after a failed connection attempt. Reads build up in a pooled buffer until
		/// PelredexParser stops returning -1, meaning incomplete. One full command is read, queued
		/// for ProcessConnection and reading stops, because the stream is later handed to a
		/// sandbox.
		/// </summary>
		private async void ReceiveClient(Action action)
		{
			System.IO.Stream stream = action.Info as System.IO.Stream;
			ConnDescr descr;
			if (stream == null)
			{
				descr = action.Info as ConnDescr;
				stream = descr.Stream;
			}
			else
			{
				descr = this._connDescrPool.GetDescr();
			}

			byte[] receiveBuffer = this._clientBufferPool.GetBuffer();
			descr.Stream = stream;

			try
			{
				int offset = 0;
				int bufferSize = receiveBuffer.Length;

				while (true)
				{
					int receivedBytes = await stream.ReadAsync(receiveBuffer, offset, bufferSize);
					// A zero-byte read means the peer closed. A connection that never registered
					// is closed directly; a registered one goes through Disconnected so the
					// session check applies.
					if (receivedBytes <= 0)
					{
						if (descr.IsNew)
							descr.Close();
						else
							this.Disconnected(descr.ClientId, descr.SessionId);
						break;
					}

					PelredexCommand command;

					if (PelredexParser.ParseCommand(receiveBuffer, 0, offset + receivedBytes, out command) == -1)
					{
						// Example with a 1,024-byte buffer: a first read of 300 bytes is
						// incomplete, so offset becomes 300 and 724 bytes remain for the next
						// read. Once 1,024 bytes have built up without a complete command, the
						// connection is dropped.
						if(receiveBuffer.Length == offset + receivedBytes)
						{
							if (descr.IsNew)
								descr.Close();
							else
								this.Disconnected(descr.ClientId, descr.SessionId);

							this.LogWrite("Too long command");
							break;
						}

						this.LogWrite("Continue");
						offset += receivedBytes;
						bufferSize -= receivedBytes;

						continue;
					}

					descr.Command = command;

					this.AddAction(new Action(ActionType.ProcessClientConnection, descr));

					break;
				}
			}
			catch (Exception exception)
			{
				this.LogWrite("Exception in receiving client: " + exception.ToString());
				if (descr.IsNew)
					descr.Close();
				else
					this.Disconnected(descr.ClientId, descr.SessionId);
			}
			finally
			{
				this._clientBufferPool.ReturnBuffer(receiveBuffer);
			}
		}

		/// <summary>
		/// Queues each raw socket for the loop, which starts a six-byte receive on it.
		/// </summary>
		private async void tcpServiceAccepting()
		{
		    try
		    {
		        while (true)
		        {
		            ActionType type = ActionType.NewServiceConnection;

		            Socket socket = await this._servicePortListener.AcceptSocketAsync();

		            this.AddAction(new Action(type, socket));
		        }
		    }
		    catch (ObjectDisposedException)
		    {
		    }
		}

		/// <summary>
		/// Expects the certificate id and port in a single receive of at least 6 bytes, read in the
		/// machine's byte order. It answers one byte, 0 to accept and 1 to refuse. Every path
		/// detaches the handler, returns the buffer and disposes the args. The certificate is
		/// looked up again in the loop because it may be removed in the meantime.
		/// </summary>
		private void serviceRecieve_Completed(Object sender, SocketAsyncEventArgs e)
		{
			Socket socket = e.UserToken as Socket;

			e.Completed -= serviceRecieve_Completed;

			if (e.SocketError != SocketError.Success || e.BytesTransferred < 6)
			{
				socket.Close();
				this._servicePortBufferPool.ReturnBuffer(e.Buffer);
				e.Dispose();
				return;
			}

			uint certId = BitConverter.ToUInt32(e.Buffer, 0);
			ushort port = BitConverter.ToUInt16(e.Buffer, 4);

			CertificateDescr descr;
			
			if (this._certificateDictionary.TryGetValue(certId, out descr) && descr.ContainsPort(port))
			{
				e.Buffer[0] = 0;
				socket.Send(e.Buffer, 1, SocketFlags.None);

				this.AddAction(new Action(ActionType.ProcessServiceConnection, socket, (int)certId, (int)port));
			}
			else
			{
				e.Buffer[0] = 1;
				socket.Send(e.Buffer, 1, SocketFlags.None);

				socket.Close();
			}

			this._servicePortBufferPool.ReturnBuffer(e.Buffer);
			e.Dispose();
		}

        /// <summary>
        /// Runs the action loop on the calling thread and never returns normally, because its
        /// finally block ends with Environment.Exit(-1). Before the loop it hooks unhandled
        /// exceptions, opens the optional log file, loads the SSL certificate, starts the listeners
        /// and schedules resource checks.
        /// </summary>
        [LoaderOptimization(LoaderOptimization.MultiDomain)]
        [System.Security.SecurityCritical]
        internal void Main(System.Net.IPEndPoint clientPoint, IPEndPoint servicePoint, String path, bool logFile)
		{
            if (this.IsServerRunning)
            {
                throw new ServerRunningPelredexException();
            }

            this.IsServerRunning = true;
            this._logFile = logFile;

            AppDomain.CurrentDomain.UnhandledException += this.Domain_UnhandledException;
            try
            {
                AppDomain.MonitoringIsEnabled = true;
            }
            catch (NotImplementedException)
            {
                // Mono has no AppDomain monitoring: the watchdog's processor and memory checks fail
                // and are logged.
            }


		    if (logFile)
		    {
		        this._writer = new LogWriter(path + "\\logs.txt");
		        this._writer.Start();
		    }

            try
            {
                if (this.SslCertificate != null)
                {
                    // Any failure here leaves _sslCertificate null, so no TLS listener is started
                    // below.
                    _sslCertificate = new X509Certificate2(this.SslCertificate, "", X509KeyStorageFlags.PersistKeySet);
                    LogWrite("SSL certificate loaded");
                }
            }
            catch (Exception)
            {
            }


            this.LogWrite("Start");

			int port = clientPoint.Port;
			// The plain client port is forced even and TLS uses the next odd port. Example: 5001
			// becomes 5000 with TLS on 5001, and 5000 stays 5000 with TLS on 5001.
			if ((port & 0x1) != 0)
			{
				port -= 1;
				clientPoint = new IPEndPoint(clientPoint.Address, port);
			}

			IPEndPoint sslClientPoint = new IPEndPoint(clientPoint.Address, port + 1);

			this._mainDirectory = path;

			this._clientPortListener = new TcpListener(clientPoint);
			this._servicePortListener = new TcpListener(servicePoint);

			this._clientPortListener.Start();
			this._servicePortListener.Start();

			this.tcpClientAccepting();
			this.tcpServiceAccepting();

		    if (this._sslCertificate != null)
		    {
		        this._sslClientPortListener = new TcpListener(sslClientPoint);
                this._sslClientPortListener.Start();
                this.sslClientAccepting();
            }

			if (this.CheckResourcesPeriod > 0)
			{
				this.CheckResources();
			}

			// Handlers that are async void return at their first await, so the loop may start the
			// next action while earlier work is still running.
			try
			{
				while (true)
				{
					Action action;

					if (!this._actionQueue.TryDequeue(out action))
					{
						this._wait.WaitOne();
						continue;
					}

					switch (action.Type)
					{
						case ActionType.CreateCertificate:
							this.CreateCertificate(action);
							break;

						case ActionType.RemoveCertificate:
							this.RemoveCertificate(action);
							break;

						case ActionType.StartSandbox:
							this.StartSandbox(action);
							break;

						case ActionType.StopSandbox:
							this.StopSandbox(action);
							break;

						case ActionType.NewSandbox:
							this.CreateNewSandbox(action);
							break;

						case ActionType.ReloadSandbox:
							this.ReloadSandbox(action);
							break;

						case ActionType.RemoveSandbox:
							this.RemoveSandbox(action);
							break;

						case ActionType.NewClientConnection:
							this.LogWrite("New client connection");
							this.ReceiveClient(action);
							break;

						case ActionType.ProcessClientConnection:
							this.ProcessConnection(action);
							break;

						case ActionType.NewServiceConnection:
							Socket socket = action.Info as Socket;

							// The socket travels in UserToken so serviceRecieve_Completed can
							// reply on it and close it.
							SocketAsyncEventArgs args = new SocketAsyncEventArgs()
							{
								UserToken = socket
							};
							args.SetBuffer(this._servicePortBufferPool.GetBuffer(), 0, 6);
							args.Completed += serviceRecieve_Completed;

							// A false return means the receive finished synchronously and no
							// Completed event will fire, so the handler is called directly.
							if (!socket.ReceiveAsync(args))
							{
								serviceRecieve_Completed(null, args);
							}
							break;

						case ActionType.ProcessServiceConnection:
							socket = action.Info as Socket;
							uint certId = (uint)action.Number;
							ushort servicePort = (ushort)action.Number2;
							CertificateDescr descr;

							if (this._certificateDictionary.TryGetValue(certId, out descr))
							{
								descr.NewConnection(servicePort, new NSPort(socket));
							}
							else
							{
								socket.Close();
							}

							break;

						case ActionType.Switch:
							this.LogWrite("Switch");
							this.ProcessSwitchConnection(action);
							break;

						// Example: client 7 with session A was replaced by session B. A's late
						// disconnect carries A, does not match B, and is ignored, so the new
						// connection survives.
						case ActionType.Disconnected:
							ConnDescr clientDescr;
							if (this._clientConnections.TryGetValue((uint)action.Number, out clientDescr))
							{
								if (action.Number2 == (int)clientDescr.SessionId)
								{
									this.LogWrite("Disconnected");
									clientDescr.Release();
									this._clientConnections.Remove((uint)action.Number);
								}
								else
									this.LogWrite("Disconnected from old session");
							}
							else
								this.LogWrite("Disconnected from missing client id");
							break;

						case ActionType.UpdateDirectory:
							List<AppVersion> appVersions = action.Info as List<AppVersion>;
							_directoryVersion = action.Number;

							foreach (var version in appVersions)
							{
							    this.LogWrite("Update app: " + version.AppId.ToString() + ", version: " + version.Version.ToString());
								if (version.Version == -1)
								{
									_directory.Remove(version.AppId);
								}
								else
								{
									_directory[version.AppId] = version;
								}
							}

							this.SaveConfig();

							break;

						// Thrown so that the shared finally block below does the shutdown.
						case ActionType.Terminate:
							throw new TerminationException();

						// The first registration of an app id wins; registering it again keeps the
						// existing name.
						case ActionType.RegisterApp:
							{
								CertificateDescr certificateDescr;
							    if (this._certificateDictionary.TryGetValue((uint)action.Number,
							        out certificateDescr))
							    {
								    var appId = (ushort) action.Number2;
									var appName = action.Info as String;

								    var directory = certificateDescr.DebugSandbox.LocalDirectory;
								    if (!directory.ContainsKey(appId))
								    {
								        directory[appId] = new AppRef(appId, appName);
								    }
							    }
								break;
							}

						case ActionType.UnregisterApp:
							{
								CertificateDescr certificateDescr;
							    if (this._certificateDictionary.TryGetValue((uint) action.Number,
							        out certificateDescr))
							    {
							        var appId = (ushort) action.Number2;

							        var directory = certificateDescr.DebugSandbox.LocalDirectory;
							        if (directory.ContainsKey(appId))
							        {
							            directory.Remove(appId);
							        }
							    }

							    break;
							}

						// If the release sandbox is already loaded, its proxy is told directly.
						// Otherwise LoadGlobalApps passes the app on when the sandbox is next
						// created or reloaded.
						case ActionType.AddGlobalApp:
						{
							CertificateDescr certificateDescr;
							if (this._certificateDictionary.TryGetValue((uint) action.Number2, out certificateDescr))
							{
							    var appGlobalRef =
							        new GlobalApp(action.Number, action.Info as string, certificateDescr);

							    this._appIdDictionary[(uint) action.Number] = appGlobalRef;
							    certificateDescr.GlobalApps[(uint) action.Number] = appGlobalRef;
                                

							    if (certificateDescr.ReleaseSandbox.Proxy != null)
							    {
							        certificateDescr.ReleaseSandbox.Proxy.AddGlobalApp((uint)appGlobalRef.AppId, appGlobalRef.PelredexUID);
                                }
							    LogWrite("Added global app: " + appGlobalRef.AppId);
							}
							break;
						}

						// The release sandbox is reloaded so its new domain gets only the
						// remaining global apps from LoadGlobalApps. The short-reload count is
						// reset first so this reload does not count toward the five-reload limit.
						case ActionType.RemoveGlobalApp:
						{
						    GlobalApp globalApp;
						    if (this._appIdDictionary.TryGetValue((uint) action.Number, out globalApp))
						    {
						        this._appIdDictionary.Remove((uint) action.Number);
						        globalApp.Cert.GlobalApps.Remove((uint) action.Number);
						        globalApp.Cert.ReleaseSandbox.ShortReloadingCount = 0;
						        this.ReloadSandbox(globalApp.Cert.CertificateId, SandboxType.Release);
						        LogWrite("Removed global app: " + action.Number);
						    }
						    break;
						}

						case ActionType.CheckResources:
							this.CheckResources(action);
							break;

						case ActionType.SandboxStarted:
							{
								var newSandbox = this.SandboxStarted;
								if (newSandbox != null)
								{
									newSandbox(action.Info as String);
								}

								break;
							}
					}
				}
			}
			catch (TerminationException)
			{
				this.LogWrite("Terminating");
			}
			catch (Exception exception)
			{
				if (this.UnhandledExceptionCaught != null)
				{
					this.UnhandledExceptionCaught(null, exception);
				}

				this.LogWrite("Unhandled exception: " + exception.ToString());
				throw;
			}
			finally
			{
                this._clientPortListener.Stop();
                this._clientPortListener = null;

                this._servicePortListener.Stop();
                this._servicePortListener = null;

                if (this._sslCertificate != null)
                {
                    this._sslClientPortListener.Stop();
                    this._sslClientPortListener = null;
                }

				if(this._logger != null)
                {
	                this._logger.Close();
                    this._logger = null;
				}

				List<Task> unloadTasks = new List<Task>();

				foreach (var sandbox in this._domainDictionary.Values)
				{
					sandbox.DeleteFlag = true;
					if (sandbox.Block())
						unloadTasks.Add(Task.Factory.StartNew(() => this.UnloadSandbox(sandbox)));
				}

				Task.WaitAll(unloadTasks.ToArray());

				this._domainDictionary.Clear();
				this._appIdDictionary.Clear();

				this._actionQueue = new ConcurrentQueue<Action>();

                if (logFile)
				{
					this._writer.Close();
                    this._writer = null;
				}

                this.IsServerRunning = false;

				Environment.Exit(-1);
			}
		}
	}
}
