/*
 * Tracks the live connections on one registered service port and hands each new connection to the
 * sandbox that opened it. AddConnection accepts a port, subscribes to its Closed event and passes
 * it to the sandbox proxy. port_Closed removes the port from the set when it closes. Close marks
 * the descriptor closed and closes every tracked connection. One spin lock guards the connection
 * set.
 */
using System;
using System.Collections.Generic;
using Pelredex.Subcore;
using System.Threading;

namespace Pelredex
{
    /// <summary>
    /// Describes one open service port
    /// </summary>
    class ServicePortDescr
    {
        /// <summary>
        /// Port number
        /// created/open by certificate
        /// </summary>
        internal ushort Port { get; set; }

        /// <summary>
        /// The sandbox which opened this port
        /// </summary>
        internal Sandbox Sandbox { get; set; }
        
        public ServicePortDescr()
        {

        }

        private bool _closed;
        internal bool IsClosed { get { return _closed; } }

        HashSet<NSPort> _connections = new HashSet<NSPort>();
        SpinLock _lock = new SpinLock();

        internal void AddConnection(NSPort port)
        {
            // A quick check without the lock. It is repeated under the lock, because Close sets
            // the flag before taking the lock.
            if (_closed)
            {
                port.Close();
                return;
            }
            bool lockReceived = false;
            try
            {
                _lock.Enter(ref lockReceived);
                // A connection that arrives while the sandbox has no proxy is closed instead of
                // being tracked.
                if (_closed || Sandbox.Proxy == null)
                {
                    port.Close();
                    return;
                }
                port.Closed += port_Closed;
                _connections.Add(port);
                // Called while the lock is held, so a concurrent Close cannot close the set before
                // the sandbox has received this port.
                Sandbox.Proxy.NewServiceConnection(port, Port);                
            }
            finally
            {
                if (lockReceived)
                {
                    _lock.Exit();
                }
            }
        }

        void port_Closed(object arg1, EventArgs arg2)
        {
            bool lockReceived = false;
            // Only NSPort senders are handled. Anything else is ignored.
            NSPort p = arg1 as NSPort;
            if (p == null)
                return;
            try
            {
                _lock.Enter(ref lockReceived);
                _connections.Remove(p);

            }
            finally
            {
                if (lockReceived)
                {
                    _lock.Exit();
                }
            }
        }

        internal void Close()
        {
            bool lockReceived = false;
            // Set before taking the lock, so an AddConnection waiting on the lock sees the flag
            // and rejects its port.
            _closed = true;
            try
            {
                _lock.Enter(ref lockReceived);
                foreach (NSPort p in _connections)
                {
                    // The handler is detached first. Otherwise closing the port would run
                    // port_Closed, which needs the lock held here and removes from the set being
                    // enumerated.
                    p.Closed -= port_Closed;
                    p.Close();
                }
            }
            finally
            {
                if (lockReceived)
                {
                    _lock.Exit();
                }
            }
        }
    }
}
