/*
 * Service contract for controlling the server remotely: certificates, sandboxes for each
 * certificate and sandbox type, the app directory with its version number, and global apps. Every
 * operation takes the server key as its first argument.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Pelredex
{
    /// <summary>
    /// WCF contract of the server's control interface, as ServerInterface implements it.
    /// </summary>
    [ServiceContract]
    internal interface IServerContract
    {
        [OperationContract]
        void CreateCerificate(string serverKey, uint certificateId);

        [OperationContract]
        void CreateCerificateExt(string serverKey, uint certificateId, string instId);

        [OperationContract]
        void RemoveCerificate(string serverKey, uint certificateId);

        [OperationContract]
        void StartSandbox(string serverKey, uint certificateId, SandboxType type);

        [OperationContract]
        void StopSandbox(string serverKey, uint certificateId, SandboxType type);

        [OperationContract]
        void ReloadSandbox(string serverKey, uint certificateId, SandboxType type);

        /// <summary>
        /// The result is nullable, so a status can be null as well as true or false.
        /// </summary>
        [OperationContract]
        bool? SandboxStatus(string serverKey, uint certificateId, SandboxType type);

        [OperationContract]
        void UpdateDirectory(string serverKey, List<AppVersion> changes, int version);

        /// <summary>
        /// Can also return null instead of a version number; UpdateDirectory supplies a version
        /// together with its changes.
        /// </summary>
        [OperationContract]
        int? DirectoryVersion(string serverKey);

        [OperationContract]
        void AddGlobalApp(string serverKey, int appId, int certId, string pelredexUID);

        [OperationContract]
        void RemoveGlobalApp(string serverKey, int appId);
    }
}
