using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OpenItem
{
    // State object for reading client data asynchronously
    public class StateObject
    {
        /// <summary>
        /// Per-connection state handed through the asynchronous receive callbacks. The buffer is
        /// reused for each chunk and the builder accumulates all text received so far.
        /// </summary>
        public Socket workSocket = null;
        public const int BufferSize = 1024;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
    }
    public class AsynchronousSocketListener
    {
        //Thread signal.
        public static ManualResetEvent allDone = new ManualResetEvent(false);
        /// <summary>
        /// Shared by every connection, so the last chunk processed from any client overwrites what
        /// an earlier client sent.
        /// </summary>
        private static string _Content;

        public static string Content
        {
            get { return AsynchronousSocketListener._Content; }
            set { AsynchronousSocketListener._Content = value; }
        }

        public AsynchronousSocketListener()
        {
        }

        public static void StartListening()
        {
            // Unused in this method; received data goes into each StateObject buffer instead.
            byte[] bytes = new Byte[1024];

            //  Establish the local endpoint for the socket.
            // Dns.GetHostName returns the name of the 
            // host running the application.
            IPHostEntry ipHostInfo = Dns.Resolve(Dns.GetHostName());
            // Binds to the first address the host name resolves to, which may be IPv6 or a
            // non-loopback interface rather than 127.0.0.1.
            IPAddress ipAddress = ipHostInfo.AddressList[0];
            IPEndPoint localEndPoint = new IPEndPoint(ipAddress, 11000);

            // Create a TCP/IP socket.
            Socket listener = new Socket(ipAddress.AddressFamily,
                SocketType.Stream, ProtocolType.Tcp);

            // Bind the socket to the local endpoint and
            // listen for incoming connections.
            try
            {
                listener.Bind(localEndPoint);
                // Up to 100 pending connections may queue before new ones are refused.
                listener.Listen(100);

                // Start an asynchronous socket to listen for connections.
                while (true)
                {
                    // Loops forever. Each pass posts one accept and blocks until AcceptCallback
                    // signals, so only one accept is outstanding at a time. The method returns
                    // only when an exception escapes.
                    Connect.LogToFile(string.Format("StartListening ->While ,Time = {0}", DateTime.Now));
                    // Set the event to nonsignaled state.
                    allDone.Reset();

                    listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
                    // Wait until a connection is made before continuing.
                    allDone.WaitOne();
                }

            }
            catch (System.Exception exp)
            {
                Connect.LogToFile(string.Format("StartListening ->Exception {1} Time = {0}", DateTime.Now, exp.Message));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Setting the event first lets the listening loop post the
        /// next accept while this connection is still being set up.
        /// </summary>
        public static void AcceptCallback(IAsyncResult ar)
        {
            // Signal the main thread to continue.
            allDone.Set();
            // Get the socket that handles the client request.
            Socket listener = (Socket)ar.AsyncState;
            Socket handler = null;
            try
            {
                handler = listener.EndAccept(ar);

                // Create the state object.
                StateObject state = new StateObject();
                state.workSocket = handler;
                // Each completed receive posts the next one until the client closes the
                // connection, so longer text is captured chunk by chunk.
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReadCallback), state);
            }
            catch (System.Exception exp)
            {
                Connect.LogToFile(string.Format("AcceptCallback ->Exception {1} Time = {0}", DateTime.Now, exp.Message));
                if (handler != null)
                    handler.Close();
            }
        }

        public static void ReadCallback(IAsyncResult ar)
        {
            // Retrieve the state object and the handler socket
            // from the asynchronous state object.
            StateObject state = (StateObject)ar.AsyncState;
            
            Socket handler = state.workSocket;

            // Read data from the client socket. 
            int bytesRead;
            try
            {
                bytesRead = handler.EndReceive(ar);
            }
            catch (System.Exception exp)
            {
                Connect.LogToFile(string.Format("ReadCallback ->Exception {1} Time = {0}", DateTime.Now, exp.Message));
                handler.Close();
                return;
            }

            // A zero-byte read means the client closed the connection. In that case nothing is
            // stored and the socket is closed.
            if (bytesRead > 0)
            {
                // There  might be more data, so store the data received so far.
                state.sb.Append(Encoding.ASCII.GetString(
                    state.buffer, 0, bytesRead));
                    Connect.LogToFile(string.Format("StartListening ->ReadCallback {1} ,Time = {0}", DateTime.Now, state.sb.ToString()));
                    // Bytes are decoded as ASCII, so any non-ASCII byte becomes '?'.
                    AsynchronousSocketListener.Content = state.sb.ToString();
                    try
                    {
                        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                            new AsyncCallback(ReadCallback), state);
                    }
                    catch (System.Exception exp)
                    {
                        Connect.LogToFile(string.Format("ReadCallback ->Exception {1} Time = {0}", DateTime.Now, exp.Message));
                        handler.Close();
                    }
                }
            else
            {
                try
                {
                    handler.Shutdown(SocketShutdown.Both);
                }
                catch (System.Exception exp)
                {
                    Connect.LogToFile(string.Format("ReadCallback ->Exception {1} Time = {0}", DateTime.Now, exp.Message));
                }
                handler.Close();
            }
        }
    }
}
