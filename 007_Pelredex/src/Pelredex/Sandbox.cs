using System;
using System.Collections.Generic;
using System.Threading;
using Pelredex.Subcore;

namespace Pelredex
{
    internal enum SandboxType
    {
        Debug,
        Release
    }

    /// <summary>
    /// Monitor-side state of one sandbox: its folder, its AppDomain and the AppManager running in
    /// it. A new sandbox starts blocked; the monitor unblocks it once its first load is done.
    /// </summary>
    internal class Sandbox
    {
        private int _blocked = 1;

        internal Sandbox(Monitor monitor)
        {
            BackProxy = new SandboxProxy(this, monitor);
            LocalDirectory = new Dictionary<uint, AppRef>();
        }

        internal string Name { get; set; }

        internal SandboxType SandboxType { get; set; }

        internal MessageCallback LogWrite { get; set; }

        internal CertificateDescr CertificateDescr { get; set; }

        internal string SandboxFolder { get; set; }

        internal AppDomain Domain { get; set; }

        internal AppManager Proxy { get; set; }

        internal SandboxProxy BackProxy { get; private set; }

        internal bool Running { get; set; }

        internal bool DeleteFlag { get; set; }

        internal int ShortReloadingCount { get; set; }

        internal long lastReloading;

        internal TimeSpan LastProcessorTime { get; set; }

        internal DateTime LastCheck { get; set; }

        /// <summary>
        /// Apps of the sandbox by id, as the clients see them in their directory.
        /// </summary>
        internal Dictionary<uint, AppRef> LocalDirectory { get; private set; }

        /// <summary>
        /// Takes the sandbox for one load, unload or reload; false while another one holds it.
        /// </summary>
        internal bool Block()
        {
            return Interlocked.CompareExchange(ref _blocked, 1, 0) == 0;
        }

        internal void Unblock()
        {
            Interlocked.Exchange(ref _blocked, 0);
        }
    }
}
