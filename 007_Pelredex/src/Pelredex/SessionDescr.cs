/*
 * Value types that carry session, client and application data, plus a remoting lease sponsor.
 * SessionDescr pairs a client id and local dir with a socket and a ClientInfo. AppRef, AppVersion
 * and GlobalApp describe applications at different levels of detail. PelredexSponsor keeps
 * remoting leases alive in one-minute renewals and uses a single shared instance.
 */
using System;
using System.Net.Sockets;

namespace Pelredex
{
    internal struct SessionDescr
    {
        #region Fields

        internal int ClientId;
        internal int LocalDir;
        internal Socket Socket;
        internal ClientInfo ClientInfo;

        #endregion

        #region Construction

        internal SessionDescr(int clientId, int localDir, Socket socket, ClientInfo clientInfo)
        {
            ClientId = clientId;
            LocalDir = localDir;
            Socket = socket;
            ClientInfo = clientInfo;
        } 
        #endregion
    }

    /// <summary>
    /// ClientInfo is a struct and is copied on assignment, but PhoneKey is an array, so the copies
    /// share the same key bytes.
    /// </summary>
    [System.Serializable]
    internal struct ClientInfo
    {
        #region Fields
        internal Pelredex.GraphicsModel.PelredexSize ScreenSize;
        internal PelredexUIModel UIModel;
        internal PelredexUIColorScheme UIColorScheme;
        internal PhoneType PhoneType;
        internal int Locale;
        internal int TimeOffset;
        internal byte[] PhoneKey;
        internal ushort DpiX;
        internal ushort DpiY;
        #endregion

        #region Construction
        /// <summary>
        /// Takes the same client settings that LoginCommand carries, so a ClientInfo can be filled
        /// straight from a login command's values.
        /// </summary>
        internal ClientInfo(Pelredex.GraphicsModel.PelredexSize screenSize, PelredexUIModel uiModel, PelredexUIColorScheme uiColorScheme, PhoneType phoneType, int locale, int timeOffset, byte[] phoneKey, ushort dpiX, ushort dpiY)
        {
            ScreenSize = screenSize;
            UIModel = uiModel;
            UIColorScheme = uiColorScheme;
            PhoneType = phoneType;
            Locale = locale;
            TimeOffset = timeOffset;
            PhoneKey = phoneKey;
            DpiX = dpiX;
            DpiY = dpiY;
        } 
        #endregion
    }

    /// <summary>
    /// Immutable pair of a 16-bit app id and a name; AppVersion and GlobalApp use int ids instead.
    /// </summary>
    internal struct AppRef
    {
        #region Properties

        internal readonly ushort AppId;
        internal readonly string AppName;

        #endregion

        #region Construction

        internal AppRef(ushort appId, string appName)
        {
            AppId = appId;
            AppName = appName;
        } 
        #endregion
    }

    /// <summary>
    /// Lease sponsor: Renewal answers every renewal request with the one-minute span, so each lease
    /// it sponsors is extended for as long as the sponsor itself answers.
    /// </summary>
    internal class PelredexSponsor : System.MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor
    {
        #region Procedures and methods
        [System.Security.SecurityCritical]
        public System.TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            return span;
        }

        [System.Security.SecurityCritical]
        public override object InitializeLifetimeService()
        {
            // Lease times may only be changed while the lease is still Initial; setting them on an
            // active lease would throw, hence the state check.
            System.Runtime.Remoting.Lifetime.ILease lease =
                    (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();

            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                // The sponsor itself lives ten minutes at first, and each call on it extends its
                // lease to at least six minutes.
                lease.InitialLeaseTime = TimeSpan.FromMinutes(10);
                lease.RenewOnCallTime = TimeSpan.FromMinutes(6);
            }

            return lease;
        } 
        #endregion

        #region Fields
        /// <summary>
        /// Single shared sponsor instance that callers can register with leases instead of creating
        /// their own.
        /// </summary>
        internal readonly static PelredexSponsor SharedSponsor = new PelredexSponsor();

        /// <summary>
        /// Span returned by Renewal for every sponsored lease.
        /// </summary>
        private TimeSpan span = new TimeSpan(0, 1, 0);
        #endregion
    }

    [System.Serializable]
    internal struct AppVersion
    {
        #region Properties

        internal readonly int AppId;
        internal readonly int Version;
        internal readonly string Name;
        internal readonly string Server;
        internal readonly int Port;
        internal readonly string IconAddress;

        #endregion

        #region Construction

        internal AppVersion(int appId, int version, string name, string server, int port, string iconAddress)
        {
            this.AppId = appId;
            this.Version = version;
            this.Name = name;
            this.Server = server;
            this.Port = port;
            this.IconAddress = iconAddress;
        }

        /// <summary>
        /// Short form with only id and version; name, server and icon address stay null and the
        /// port is 0.
        /// </summary>
        internal AppVersion(int appId, int version)
        {
            this.AppId = appId;
            this.Version = version;
            this.Name = null;
            this.Server = null;
            this.Port = 0;
            this.IconAddress = null;
        } 
        #endregion
    }

    /// <summary>
    /// Immutable link between an app id, an identifier string and a certificate descriptor.
    /// </summary>
    internal struct GlobalApp
    {
        #region Properties

        internal readonly int AppId;
        internal readonly string PelredexUID;
        internal readonly CertificateDescr Cert;

        #endregion

        #region Construction

        internal GlobalApp(int appId, string pelredexUID, CertificateDescr cert)
        {
            this.AppId = appId;
            this.PelredexUID = pelredexUID;
            this.Cert = cert;
        }

        #endregion
    }
}
