/*
 * Listens on the loopback address for short binary push messages and raises PushReceived with a
 * client ID, an event type and a text for each well-formed one. Start opens the listener and
 * launches Run, which accepts connections one at a time, reads one block from each, replies and
 * closes it. Stop ends listening.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace ObdeNix
{
    class PushServer
    {
        TcpListener _tcpListener;
        internal event Action<int, int, string> PushReceived;

        internal void Start()
        {
            try
            {
                _tcpListener = new TcpListener(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 5895));
                _tcpListener.Start();
                // Run is async void, so Start returns at Run's first await, and Run's own catch
                // blocks handle its failures.
                Run();
            } catch
            {
                Console.WriteLine("Cannot start push server");
            }
        }

        async void Run()
        {
            try
            {
                while(true)
                {
                    TcpClient client = await _tcpListener.AcceptTcpClientAsync();
                    try
                    {
                        using(client)
                        {
                            var stream = client.GetStream();
                            var readBuff = new byte[1024];   
                            var n = await stream.ReadAsync(readBuff, 0, 1024);
                            // The first received byte is echoed back as an acknowledgement before
                            // parsing.
                            await stream.WriteAsync(readBuff, 0, 1);
                            // Layout: bytes 0-3 client ID, 4-7 event type, 8-9 character count l,
                            // then l UTF-16 characters; the text is raised only if all of it
                            // arrived in this one read, e.g. l = 3 needs n of at least 16.
                            var clientId = BitConverter.ToInt32(readBuff, 0);
                            var eventType = BitConverter.ToInt32(readBuff, 4);
                            var l = BitConverter.ToInt16(readBuff, 8);
                            string s;  
                            if(l * 2 + 10 <= n)
                            {
                                s = Encoding.Unicode.GetString(readBuff, 10, l * 2);
                                if(PushReceived != null)
                                    PushReceived(clientId, eventType, s);
                            }
                        }
                    } catch
                    {
                    }
                }
            } catch
            {
            }
        }

        internal void Stop()
        {
            _tcpListener.Stop();
        }
    }
}
