/*
 * Holds the state tied to one certificate: its id and key, a debug and a release sandbox, a table
 * of global apps, and the service ports its sandboxes have opened. Sandboxes register ports
 * through TryRegisterPort. Incoming connections are then routed by port number through
 * NewConnection to the matching ServicePortDescr. ClosePort closes that port's connections and
 * drops it. One spin lock guards the port table across all of these calls.
 */
using System.Collections.Generic;

namespace Pelredex {
	class CertificateDescr {
		Dictionary<ushort, ServicePortDescr> _servicePorts = new Dictionary<ushort, ServicePortDescr>();
		System.Threading.SpinLock _spinLock = new System.Threading.SpinLock();

		internal Dictionary<uint, GlobalApp> GlobalApps {
			get {
				return _globalApps;
			}
		}

		Sandbox _debugSandbox;
		Sandbox _releaseSandbox;
		Dictionary<uint, GlobalApp> _globalApps = new Dictionary<uint, GlobalApp>();

		#region properties
		internal uint CertificateId {
			get;
			set;
		}

		internal string Key {
			get;
			set;
		}

		internal Sandbox DebugSandbox {
			get {
				return _debugSandbox;
			}
			set {
				_debugSandbox = value;
				// Sets the back-reference that lets the sandbox reach this certificate, for
				// example for port registration. The value must not be null, or this line throws.
				_debugSandbox.CertificateDescr = this;
			}
		}

		internal Sandbox ReleaseSandbox {
			get {
				return _releaseSandbox;
			}
			set {
				_releaseSandbox = value;
				_releaseSandbox.CertificateDescr = this;
			}
		}
		#endregion

		#region ServicePorts
		internal bool ContainsPort(ushort port) {
			bool lockReceived = false;
			try {
				_spinLock.Enter(ref lockReceived);
				return _servicePorts.ContainsKey(port);

			}
			finally {
				if(lockReceived) {
					_spinLock.Exit();
				}
			}
		}

		/// <summary>
		/// Called when device connected to service port
		/// </summary>
		internal void NewConnection(ushort innerPort, Pelredex.Subcore.NSPort port) {
			bool lockReceived = false;
			try {
				_spinLock.Enter(ref lockReceived);
				ServicePortDescr p;
				// The certificate lock stays held while AddConnection takes the port's own lock,
				// so locks are always taken certificate first, then port. A connection on a port
				// that nobody registered is closed at once.
				if(_servicePorts.TryGetValue(innerPort, out p)) {
					p.AddConnection(port);

				} else {
					port.Close();
				}

			}
			finally {
				if(lockReceived) {
					_spinLock.Exit();
				}
			}
		}

		internal bool TryRegisterPort(ushort innerPort, Sandbox sandbox) {
			bool lockReceived = false;


			ServicePortDescr descr;
			try {
				_spinLock.Enter(ref lockReceived);
				// The first registration of a port wins: a second sandbox asking for the same port
				// gets false, and the existing owner is kept.
				if(_servicePorts.ContainsKey(innerPort)) {
					return false;
				}
				descr = new ServicePortDescr() { Port = innerPort, Sandbox = sandbox };
				_servicePorts[innerPort] = descr;
			}
			finally {
				if(lockReceived) {
					_spinLock.Exit();
				}
			}
			return true;
		}

		internal void ClosePort(ushort innerPort) {
			bool lockReceived = false;
			try {
				_spinLock.Enter(ref lockReceived);
				// The port must be registered, or the dictionary indexer throws
				// KeyNotFoundException. Its open connections are closed before the entry is
				// removed.
				_servicePorts[innerPort].Close();
				_servicePorts.Remove(innerPort);
			}
			finally {
				if(lockReceived) {
					_spinLock.Exit();
				}
			}
		}

		#endregion

		/// <summary>
		/// Any value other than Debug, including future enum members, selects the release sandbox.
		/// </summary>
		internal Sandbox GetSandbox(SandboxType type) {
			switch(type) {
				case SandboxType.Debug:
					return DebugSandbox;
				default:
					return ReleaseSandbox;
			}
		}
	}
}
