/*
 * Wraps one TCP connection. CreateNewConnection connects, then loops reading and hands each chunk
 * to OnRecieveData until the peer closes or the stream fails. SendData waits for a pending connect
 * and any running write, so writes never overlap. Disconnect waits for pending writes before
 * closing. Failures are reported through OnException rather than thrown to callers, since every
 * public method is async void.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using ObdeNix.Data;

namespace ObdeNix.Network
{
    internal class NetworkDispatcher
    {
        TcpClient _tcpClient;
        NetworkStream _networkStream;

        Task _connectingTask;
        Task _writeTask;

        public event Action<Exception> OnException;
        public event Action<byte[], int> OnRecieveData;

        /// <summary>
        /// Connected means the read loop holds a stream; it turns false again when that loop ends.
        /// </summary>
        public bool IsConnected => _networkStream != null;

        public async void CreateNewConnection(uint ip, ushort port)
        {
            if (!IsConnected)
            {
                try
                {
                    _tcpClient = new TcpClient();
                    // The connect task is kept so SendData can wait for it.
                    _connectingTask = _tcpClient.ConnectAsync(new IPAddress(ip), port);
                    await _connectingTask;
                }
                catch (Exception e)
                {
                    _tcpClient.Close();
                    OnException(e);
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
                        // Each read gets a new buffer, so a handler may keep the array it
                        // received; count gives how many bytes are valid.
                        byte[] data = new byte[1024];
                        var count = await _networkStream.ReadAsync(data, 0, 1024);
                        // ReadAsync returning 0 means the peer closed the connection.
                        if (count == 0)
                            break;
                        OnRecieveData(data, count);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // Reached when the stream is closed locally, e.g. by Disconnect, and treated
                    // as a normal end.
                    Console.WriteLine("Read closed");
                }
                catch (Exception e)
                {
                    OnException(e);
                    return;
                }
                finally
                {
                    _networkStream = null;
                }
            }
        }

        public async void SendData(RawData data)
        {
            try
            {
                if (_connectingTask != null)
                    await _connectingTask;
                NetworkStream ns = _networkStream;
                // Loops because another sender, woken by the same finished write, may already have
                // started the next one.
                while (_writeTask != null)
                    await _writeTask;
                _writeTask = data.WriteToStreamAsync(ns);
                try
                {
                    await _writeTask;
                }
                finally
                {
                    _writeTask = null;
                }
            }
            catch (ObjectDisposedException)
            {
                Console.WriteLine("Write closed");
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        public async void Disconnect()
        {
            try
            {
                // Pending writes finish before the client is closed. Closing it also ends the read
                // loop in CreateNewConnection.
                var tcpClient = _tcpClient;
                while (_writeTask != null)
                    await _writeTask;
                tcpClient.Close();
            }
            catch
            {
                Console.WriteLine("Disconnect closed");
            }
        }
    }
}
