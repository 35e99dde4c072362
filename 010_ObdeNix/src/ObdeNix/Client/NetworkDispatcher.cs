/*
 * Manages one TCP client connection. CreateNewConnection connects to an IPv4 address given as a
 * uint. It then loops reading the socket and passes each chunk to OnRecieveData until the peer
 * closes or a read fails, reporting failures through OnException. SendData waits for any connect
 * in progress and queues behind the previous write, so writes to the shared stream do not overlap.
 * Disconnect waits for pending writes before closing the client.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using ObdeNix.Data;

namespace ObdeNix.Client
{
    class NetworkDispatcher
    {
        private TcpClient _tcpClient = null;

        private NetworkStream _networkStream = null;

        /// <summary>
        /// Set only while ConnectAsync is being awaited; SendData awaits it so data is not written
        /// before the socket is connected.
        /// </summary>
        private Task _connectingTask = null;

        /// <summary>
        /// The most recent write in flight; SendData and Disconnect wait on it so writes stay in
        /// order.
        /// </summary>
        private Task _writeTask = null;

        async public void CreateNewConnection(uint ip, ushort port)
        {
            // A second call does nothing while a connect is pending or the read loop holds the
            // stream.
            if (this._connectingTask == null && IsConnected == false)
            {
                try
                {
                    _tcpClient = new TcpClient();

                    _connectingTask = _tcpClient.ConnectAsync(new IPAddress(ip), port);
                    await _connectingTask;

                } catch (Exception ex)
                {
                    _tcpClient.Close();
                    if (OnException != null)
                        OnException(ex);
                    return;
                }
                finally
                {
                    _connectingTask = null;
                }

                try
                {
                    _networkStream = _tcpClient.GetStream();

                    while (true)
                    {
                        // A fresh buffer is made for each read, so a handler may keep the array
                        // after the next read starts; only the first bytesReaded bytes are valid.
                        byte[] rawData = new byte[1024];
                        int bytesReaded = await _networkStream.ReadAsync(rawData, 0, 1024);

                        // ReadAsync returns 0 once the remote side has closed the connection,
                        // which ends the loop.
                        if (bytesReaded > 0)
                        {
                            OnRecieveData(rawData, bytesReaded);
                        }
                        else
                        {
                            _tcpClient.Close();
                            OnException(new Exception());
                            break;
                        }
                        Console.WriteLine("Recieve: " + bytesReaded);
                    }
                }
                catch (Exception ex)
                {
                    if (OnException != null)
                        OnException(ex);
                    Console.WriteLine(ex.ToString());
                }
                finally
                {
                    // Clearing the stream makes IsConnected false, which lets CreateNewConnection
                    // be called again.
                    this._networkStream = null;
                }
            }
        }

        async public void SendData(RawData data)
        {
            try
            {
                // The field is copied to a local because the connect method's finally resets it to
                // null.
                var writeTask = _connectingTask;
                if (writeTask != null)
                {
                    await writeTask;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return;
            }

            Task ownWrite = null;
            try
            {
                // The loop after this line re-checks after every await, because another waiting
                // sender may start its own write as soon as the awaited one completes.
                NetworkStream networkStream = _tcpClient.GetStream();

                while (_writeTask != null && !_writeTask.IsCompleted ) await _writeTask;

                Console.WriteLine("Start write: " + data.Count);

                ownWrite = _writeTask = data.WriteToStreamAsync(networkStream);
                await _writeTask;

                Console.WriteLine("Stop write");
            }
            catch (ObjectDisposedException)
            {
                Console.WriteLine("Write closed");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                this._networkStream = null;
            }
            finally
            {
                // The field is cleared only if no later write replaced this call's task, so a
                // newer write stays visible to waiting callers.
                if (_writeTask == ownWrite)
                    _writeTask = null;
            }
        }

        async public void Disconnect()
        {
            try
            {
                // The client is taken before waiting, so the instance closed is the one that was
                // current when Disconnect was called.
                var client = _tcpClient;
                while (_writeTask != null && !_writeTask.IsCompleted) await _writeTask;
                client.Close();
            }
            catch
            {
                Console.WriteLine("Disconnect closed");
            }
            finally
            {
                _writeTask = null;
            }
        }

        public event Action<Exception> OnException;

        public event Action<byte[], int> OnRecieveData;

        /// <summary>
        /// This follows the stream held by the read loop, not the socket state.
        /// </summary>
        public bool IsConnected { get { return _networkStream != null; } }
    }
}
