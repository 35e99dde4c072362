/*
 * Serves as a base class for services that own inner ports. MAppMain records the load time,
 * subscribes to port and TCP events, and runs the derived Main. When Main ends or throws, it
 * closes every inner port the service still holds. Events are routed by port number to the
 * matching InnerPort and ignored for ports this service does not hold.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Pelredex.Subcore
{
    public abstract class PelredexService : MApp
    {
        protected object[] Params { get; private set; }

        internal object[] InternalParams
        {
            get
            {
                return Params;
            }
            set
            {
                Params = value;
            }
        }

        internal DateTime LoadTime { get; set; }

        /// <summary>
        /// Keyed by port number. Entries are added by RegisterInnerPort and removed on failed
        /// registration or by ClosePort.
        /// </summary>
        Dictionary<ushort, InnerPort> _innerPorts = new Dictionary<ushort, InnerPort>();
        bool _closing;

        protected PelredexService()
        {
        }

        internal override async Task MAppMain()
        {
            try
            {
                LoadTime = DateTime.Now;
                PortRegistered += PelredexService_PortRegistered;
                NewConnectionReceived += PelredexService_NewConnectionReceived;
                TcpRecieved += PelredexService_TcpRecieved;
                TcpClosed += PelredexService_TcpClosed;
                await Main();
            }
            finally
            {
                // While _closing is set, ClosePort leaves the dictionary alone, so no entry is
                // removed during the foreach below.
                _closing = true;
                foreach (var port in _innerPorts.Values)
                {
                    port.Close();
                }
            }
        }

        protected abstract Task Main();

        private void PelredexService_TcpClosed(object obj, ushort port, int connectionId)
        {
            InnerPort item;
            if (_innerPorts.TryGetValue(port, out item))
            {
                item.CloseConnection(connectionId);
            }
        }

        private void PelredexService_TcpRecieved(object obj, ushort port, int connectionId, Buffer buffer)
        {
            InnerPort item;
            if (_innerPorts.TryGetValue(port, out item))
            {
                item.RecieveData(connectionId, buffer);
            }
        }

        private void PelredexService_NewConnectionReceived(object obj, ushort port, NSPipe pipe)
        {
            InnerPort item;
            if (_innerPorts.TryGetValue(port, out item))
            {
                item.NewConnection(pipe);
            }
        }

        protected InnerPort RegisterInnerPort(ushort port, int bufferSize = NSPort.normalBufferSize)
        {
            // A port can be held only once per service; a second registration throws.
            if (_innerPorts.ContainsKey(port))
            {
                throw new Exception("This port is already owned by this service");
            }
            var innerPort = new InnerPort(this, port, bufferSize);
            // Stored before AppManager is told, so the PortRegistered handler can find the entry.
            _innerPorts[port] = innerPort;
            AppManager.RegisterInnerPort(this, port);
            return innerPort;
        }

        private void PelredexService_PortRegistered(object obj, ushort innerPort, PortRegistrationResult result)
        {
            // The indexer throws if the port is not held here. On Fail the entry is removed, but
            // the InnerPort is still given the result.
            InnerPort item = _innerPorts[innerPort];
            if (result == PortRegistrationResult.Fail)
            {
                _innerPorts.Remove(innerPort);
            }
            item.RegistrationResult(result);
        }

        internal void ClosePort(ushort port)
        {
            if (!_closing)
            {
                _innerPorts.Remove(port);
            }
            // AppManager is told in both cases; only the local removal is skipped during shutdown.
            AppManager.CloseInnerPort(port);
        }

        internal void Trace(string msg)
        {
            base.Trace(msg);
        }
    }
}
