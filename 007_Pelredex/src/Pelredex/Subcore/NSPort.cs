/*
 * Wraps a socket or stream as a remotable port that performs single reads and writes for its
 * NSPipe. Send and Recieve are async void, so callers cannot await them. Each takes a buffer from
 * one of three static size-class pools and does one stream operation. It reports the outcome to
 * the pipe through Sended or Received, then returns the buffer in finally. Failures close the
 * stream and report false or -1.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Pelredex.Subcore
{
    public partial class NSPort : MarshalByRefObject
    {
        internal const int shortBufferSize = 256;
        internal const int normalBufferSize = 10240;
        internal const int longBufferSize = 65536;

        /// <summary>
        /// The pools are static, so every port in the application domain shares them.
        /// </summary>
        private static BufferPool _shortPool = new BufferPool(shortBufferSize, 8);
        private static BufferPool _normalPool = new BufferPool(normalBufferSize, 8);
        private static BufferPool _longPool = new BufferPool(longBufferSize, 8);

        /// <summary>
        /// Set by the NSPipe constructor through Register; all completion callbacks go to this
        /// pipe.
        /// </summary>
        private NSPipe _pipe;

        private Stream _networkStream;

        public event System.Action<object, EventArgs> Closed;

        public NSPort(Socket socket)
        {
            // Passing true gives the NetworkStream ownership of the socket, so closing the stream
            // also closes the socket.
            _networkStream = new NetworkStream(socket, true);
        }

        public NSPort(Stream stream)
        {
            _networkStream = stream;
        }

        internal void Register(NSPipe pipe)
        {
            _pipe = pipe;
        }

        [System.Security.SecuritySafeCritical]
        internal void Close()
        {
            // Handlers run before the lease is released and the stream is closed.
            if (Closed != null)
                Closed(this, EventArgs.Empty);

            try
            {
                var lease = GetLifetimeService() as System.Runtime.Remoting.Lifetime.ILease;
                if (lease != null)
                {
                    lease.Unregister(PelredexSponsor.SharedSponsor);
                }
            }
            catch (AppDomainUnloadedException)
            {
            }

            // A null stream here means FreeStream was called, and the stream is left open.
            if (_networkStream != null)
                _networkStream.Close();
        }

        internal void FreeStream()
        {
            _networkStream = null;
        }

        internal async void Send(IntPtr ptr, int count)
        {
            byte[] buffer;

            // The smallest fitting class is chosen. For example, 300 bytes uses a 10240-byte
            // pooled buffer, and 70000 bytes gets a new array.
            if (count <= shortBufferSize)
            {
                buffer = _shortPool.GetBuffer();
            }
            else if (count <= normalBufferSize)
            {
                buffer = _normalPool.GetBuffer();
            }
            else if (count <= longBufferSize)
            {
                buffer = _longPool.GetBuffer();
            }
            else
            {
                buffer = new byte[count];
            }

            CopyToBuffer(ptr, buffer, count);

            // The field is copied to a local so the error path closes the same stream that was
            // written, even if FreeStream clears the field meanwhile.
            Stream stream = _networkStream;

            try
            {
                await stream.WriteAsync(buffer, 0, count);
                _pipe.Sended(true);
            }
            catch (AppDomainUnloadedException)
            {
                // The pipe's domain is gone, so no completion is reported to it.
                stream.Close();
            }
            catch (Exception)
            {
                stream.Close();
                _pipe.Sended(false);
            }
            finally
            {
                // Buffers are returned by matching Length, so each pooled buffer goes back to its
                // own pool. Arrays larger than longBufferSize match none and are left to the
                // garbage collector.
                if (buffer.Length == shortBufferSize)
                {
                    _shortPool.ReturnBuffer(buffer);
                }
                else if (buffer.Length == normalBufferSize)
                {
                    _normalPool.ReturnBuffer(buffer);
                }
                else if (buffer.Length == longBufferSize)
                {
                    _longPool.ReturnBuffer(buffer);
                }
            }
        }

        [System.Security.SecuritySafeCritical]
        private void CopyToBuffer(IntPtr ptr, byte[] buffer, int count)
        {
            System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, count);
        }

        internal async void Recieve(int size)
        {
            byte[] buffer;

            if (size <= shortBufferSize)
            {
                buffer = _shortPool.GetBuffer();
            }
            else if (size <= normalBufferSize)
            {
                buffer = _normalPool.GetBuffer();
            }
            else if (size <= longBufferSize)
            {
                buffer = _longPool.GetBuffer();
            }
            else
            {
                buffer = new byte[size];
            }

            Stream stream = _networkStream;

            try
            {
                // One ReadAsync may return fewer than size bytes; only the first count bytes of
                // the buffer are valid afterwards.
                int count = await stream.ReadAsync(buffer, 0, size);

                if (count > 0)
                {
                    ReceiveCompleted(buffer, count);
                }
                else
                {
                    // when count == 0 connection is closed
                    _networkStream.Close();
                    // -1 tells the pipe that the stream has ended.
                    _pipe.Received(-1);
                }
            }
            catch (AppDomainUnloadedException)
            {
                stream.Close();
            }
            catch (Exception)
            {
                stream.Close();
                // Reporting is guarded on its own, because the pipe may belong to an unloaded
                // domain.
                try
                {
                    _pipe.Received(-1);
                }
                catch (AppDomainUnloadedException)
                {
                }
            }
            finally
            {
                if (buffer.Length == shortBufferSize)
                {
                    _shortPool.ReturnBuffer(buffer);
                }
                else if (buffer.Length == normalBufferSize)
                {
                    _normalPool.ReturnBuffer(buffer);
                }
                else if (buffer.Length == longBufferSize)
                {
                    _longPool.ReturnBuffer(buffer);
                }
            }
        }

        [System.Security.SecurityCritical]
        public override object InitializeLifetimeService()
        {
            var lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.Register(PelredexSponsor.SharedSponsor);
            }
            return lease;
        }
    }
}
