/*
 * Exposes the IServerContract operations and forwards each one to a single Monitor, but only when
 * the caller's serverKey equals the monitor's _serverKey string. With a mismatched key the void
 * operations return without doing anything. The two query operations return null instead, so a
 * null from SandboxStatus or DirectoryVersion can mean that the key was rejected.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelredex;

namespace Pelredex
{
    /// <summary>
    /// With InstanceContextMode.Single, WCF uses this one instance for every call, so every client
    /// goes through the same _monitor.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class ServerInterface : IServerContract
    {
        private Monitor _monitor;


        /// <summary>
        /// The monitor is supplied once here and is both the source of the expected key and the
        /// target of every forwarded call.
        /// </summary>
        public ServerInterface(Monitor monitor)
        {
            _monitor = monitor;
        }


        public void CreateCerificate(string serverKey, uint certificateId)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.CreateCertificate(certificateId);
        }


        /// <summary>
        /// Uses the same key check as CreateCerificate; the extra instId is passed to the
        /// two-argument CreateCertificate overload.
        /// </summary>
        public void CreateCerificateExt(string serverKey, uint certificateId, string instId)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.CreateCertificate(certificateId, instId);
        }


        public void RemoveCerificate(string serverKey, uint certificateId)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.RemoveCertificate(certificateId);
        }


        public void StartSandbox(string serverKey, uint certificateId, SandboxType type)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.StartSandbox(certificateId, type);
        }


        public void StopSandbox(string serverKey, uint certificateId, SandboxType type)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.StopSandbox(certificateId, type);
        }


        public void ReloadSandbox(string serverKey, uint certificateId, SandboxType type)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.ReloadSandbox(certificateId, type);
        }


        /// <summary>
        /// The nullable result lets a wrong key come back as null rather than as true or false.
        /// </summary>
        public bool? SandboxStatus(string serverKey, uint certificateId, SandboxType type)
        {
            if (_monitor._serverKey == serverKey)
                return _monitor.GetStatus(certificateId, type);
            else
                return null;
        }


        public void UpdateDirectory(string serverKey, List<AppVersion> changes, int version)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.UpdateDirectory(changes, version);
        }


        /// <summary>
        /// Returns null for a wrong key, otherwise the monitor's directory version.
        /// </summary>
        public int? DirectoryVersion(string serverKey)
        {
            if (_monitor._serverKey == serverKey)
                return _monitor.DirectoryVersion();
            else
                return null;
        }


        public void AddGlobalApp(string serverKey, int appId, int certId, string pelredexUID)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.AddGlobalApp(appId, certId, pelredexUID);
        }


        public void RemoveGlobalApp(string serverKey, int appId)
        {
            if (_monitor._serverKey == serverKey)
                _monitor.RemoveGlobalApp(appId);
        }
    }
}
