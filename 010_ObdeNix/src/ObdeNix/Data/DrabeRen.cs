/*
 * Serializable record of a server: its name, its IP packed into a 32-bit integer, a 16-bit port
 * and a certificate id.
 */
using System;

namespace ObdeNix.Data {
    /// <summary>
    /// Stores information about a server
    /// </summary>
    [Serializable]
    public class DrabeRen {
        public string ServerName {
            get;
            set;
        }

        public UInt32 IP {
            get;
            set;
        }

        public UInt16 Port {
            get;
            set;
        }

        public UInt32 CertificateId {
            get;
            set;
        }

        /// <summary>
        /// Returns only the name, so a control that shows items through ToString lists the server
        /// by name.
        /// </summary>
        public override string ToString() {
            return ServerName;
        }
    }
}
