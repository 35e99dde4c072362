/*
 * Acts as the object a sandbox calls to reach the host side. It derives from MarshalByRefObject so
 * that calls can cross an application-domain boundary. Registration, session, reload and start
 * notices are forwarded to the Monitor under the sandbox's name or certificate id. Port
 * registration and closing go to the sandbox's CertificateDescr. StartWatch watches the app
 * directory for DLL changes and triggers a sandbox reload for each relevant one.
 */
namespace Pelredex
{
    using System;
    using System.IO;
    using System.Threading;
    using Pelredex.Subcore;

    using System.IO.Pipes;
    using System.Diagnostics;
    using System.ServiceModel.Channels;

    internal partial class SandboxProxy: MarshalByRefObject
    {
        private Sandbox _sandBox;

        private Monitor _monitor;

        private FileSystemWatcher _watcher;

        private DateTime _lastChanged = DateTime.Now;

        private string _nameLastChanged = "";

        internal SandboxProxy(Sandbox sandbox, Monitor monitor)
        {
            _sandBox = sandbox;
            _monitor = monitor;
        }

        #region Methods

        internal void Reload()
        {
            // Resets the sandbox's short-reload counter every time this proxy requests a reload,
            // before the monitor reloads by name.
            _sandBox.ShortReloadingCount = 0;
            _monitor.ReloadSandbox(_sandBox.Name);
        }

        internal void LogWrite(string message)
        {
            if(_sandBox.LogWrite != null)
                _sandBox.LogWrite(_sandBox.Name, message);
        }

        internal void SandboxStarted()
        {
            _monitor.SandboxStart(_sandBox.Name);
        }

        internal void RegisterApp(ushort num, string name)
        {
            //WCF stub :(
            if (num > 256)
                return;

            // Apps are keyed by the certificate id together with the number. A number above 256
            // returns early without reaching the monitor.
            _monitor.RegisterApp(_sandBox.CertificateDescr.CertificateId, num, name);
        }

        internal void UnRegisterApp(ushort num)
        {
            _monitor.UnregisterApp(_sandBox.CertificateDescr.CertificateId, num);
        }

        internal void Disconnected(uint clientId, uint sessionId)
        {
            _monitor.Disconnected(clientId, sessionId);
        }

        internal void Switch(uint clientId, uint appId)
        {
            _monitor.Switch(clientId, appId);
        }

        internal bool RegisterPort(ushort port)
        {
            return _sandBox.CertificateDescr.TryRegisterPort(port, _sandBox);
        }

        internal void ClosePort(ushort port)
        {
            _sandBox.CertificateDescr.ClosePort(port);
        }

        #endregion Methods
    }

    internal partial class SandboxProxy
    {
        /// <summary>
        /// We should to return null, beacuse
        /// if we dont override this methods then we get
        /// default lease time is 5 minutes and then
        /// we get an exception.
        /// So this is the only way to allow object live infinite.
        /// </summary>
        [System.Security.SecurityCritical]
		public override object InitializeLifetimeService()
		{
			return null;
		}
    }


    internal partial class SandboxProxy
    {
        internal string LibraryDirectory { get; set; }

        internal string DataDirectory { get; set; }

        internal string AppDirectory { get; set; }

        [System.Security.SecuritySafeCritical]
        internal void StartWatch()
        {
            // AppDirectory must be set before this call. Backslashes are turned into the platform
            // separator so the same path string also works where the separator is '/'.
            _watcher = new FileSystemWatcher(AppDirectory.Replace('\\', Path.DirectorySeparatorChar), "*.dll");
            _watcher.Created += (s, e) =>
            {            
                Reload();
                // Records the file and time of the creation so that a Changed event for the same
                // file right after it does not reload a second time.
                _lastChanged = DateTime.Now;
                _nameLastChanged = e.FullPath;
            };

            _watcher.Deleted += (s, e) =>
            {
                Reload();
            };

            _watcher.Changed += (s, e) =>{
                lock (_nameLastChanged)
                {
                    // Reloads unless the same file changed within 100 ms. For example, a Created
                    // event at t followed by a Changed event for that path at t+40 ms is skipped,
                    // while one at t+150 ms or for another DLL reloads.
                    if (DateTime.Now.Subtract(_lastChanged).TotalMilliseconds > 100 || e.FullPath != _nameLastChanged)
                    {
                        Reload();
                    }                    
                    _lastChanged = DateTime.Now;
                    _nameLastChanged = e.FullPath;
                }
            };

            // Renames, creations and deletions come through FileName, and writes come through
            // LastWrite. Other attribute changes raise nothing.
            _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;

            _watcher.EnableRaisingEvents = true;
        }

        internal void StopWatch()
        {
            // Must follow StartWatch, since _watcher is null before that.
            _watcher.EnableRaisingEvents = false;
            _watcher = null;
        }
    }
}
