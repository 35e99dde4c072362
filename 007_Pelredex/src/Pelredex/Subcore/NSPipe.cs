/*
 * Exposes a remotable pipe over an NSPort with awaitable Send and Recieve calls. An Interlocked
 * flag lets only one send and one receive run at a time. Each call hands work to the port and
 * awaits an unstarted placeholder Task, which the port starts through Sended or Received when the
 * I/O finishes. The task is then replaced so the next call waits again. Results come back through
 * shared fields: _sendSuccess for sends, and _recievedCount plus the caller's buffer for receives.
 */
using System;
using System.Threading.Tasks;

namespace Pelredex.Subcore
{
    public partial class NSPipe : MarshalByRefObject
    {
        private bool _sendSuccess = false;
        private byte[] _receivedBuffer = null;
        private int _receivedOffset = 0;
        private int _sendingFlag = 0;
        private int _recievingFlag = 0;
        /// <summary>
        /// These placeholders do no real work; Start is called from the port callbacks only to let
        /// the awaiting method continue.
        /// </summary>
        private Task _sendTask = new Task(SoftThread.NothingAction);
        private Task _recieveTask = new Task(SoftThread.NothingAction);
        /// <summary>
        /// Byte count of the last receive, set to -1 by the port when the stream ended or failed.
        /// </summary>
        private int _recievedCount = -1;

        private NSPort _port;

        public NSPipe(NSPort port)
        {
            _port = port;
            _port.Register(this);
        }

        [System.Security.SecuritySafeCritical]
        public void Close()
        {
            var lease = GetLifetimeService() as System.Runtime.Remoting.Lifetime.ILease;
            // Removing the shared sponsor stops it from renewing this object's remoting lease.
            if (lease != null) lease.Unregister(PelredexSponsor.SharedSponsor);
            // A port whose domain or proxy is already gone raises RemotingException, which is
            // ignored so Close still returns normally.
            try
            {
                _port.Close();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
        }

        public void CloseAndPersistStream()
        {
            // Clearing the port's stream reference first makes the port's Close skip closing it,
            // so the underlying stream is left open.
            _port.FreeStream();
            Close();
        }

        public async Task<bool> Send(byte[] buffer, int offset, int count)
        {
            try
            {
                if (buffer.Length < offset + count)
                {
                    throw new ArgumentException("Buffer length is less then offset + count");
                }
                if (System.Threading.Interlocked.Exchange(ref _sendingFlag, 1) == 0)
                {
                    _sendSuccess = true;
                    while (_sendSuccess && count > 0)
                    {
                        // Chunks are at most longBufferSize, so 150000 bytes go out as 65536,
                        // 65536 and 18928, each awaited before the next is sent.
                        int sendSize = count > NSPort.longBufferSize ? NSPort.longBufferSize : count;
                        SendToPort(buffer, offset, sendSize);
                        offset += sendSize;
                        count -= sendSize;
                        await _sendTask;
                        _sendTask = new Task(SoftThread.NothingAction);
                    }
                    // Releases the flag so another Send may start. The result is false if any
                    // chunk failed, which also ended the loop early.
                    _sendingFlag = 0;
                    return _sendSuccess;
                }
                else
                {
                    throw new Exception("Already sending");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<int> Recieve(byte[] buffer, int offset, int count)
        {
            try
            {
                if (offset + count > buffer.Length)
                {
                    throw new ArgumentException("Buffer length is less then offset + count");
                }
                // A single call returns at most longBufferSize bytes, so callers needing more must
                // call again.
                if (count > NSPort.longBufferSize)
                {
                    count = NSPort.longBufferSize;
                }
                if (System.Threading.Interlocked.Exchange(ref _recievingFlag, 1) == 0)
                {
                    // Received(IntPtr, int) copies into this buffer starting at offset.
                    _receivedBuffer = buffer;
                    _receivedOffset = offset;
                    // The port reads once and starts _recieveTask through one of the Received
                    // overloads, storing the count or -1.
                    _port.Recieve(count);
                    await _recieveTask;
                    _recieveTask = new Task(SoftThread.NothingAction);
                    int receivedSize = _recievedCount;
                    // Dropping the reference means the caller's array is not held between
                    // receives.
                    _receivedBuffer = null;
                    _recievingFlag = 0;
                    return receivedSize;
                }
                else
                {
                    throw new Exception("Already receiving");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        //called from port
        internal void Sended(bool success)
        {
            // Stored before Start so the resumed Send reads this call's outcome.
            _sendSuccess = success;
            _sendTask.Start();
        }

        internal void Received(int count)
        {
            _recievedCount = count;
            _recieveTask.Start();
        }

        [System.Security.SecuritySafeCritical]
        internal void Received(IntPtr ptr, int count)
        {
            // Copies into the buffer and offset that Recieve stored, so it is only valid while a
            // receive is in progress.
            System.Runtime.InteropServices.Marshal.Copy(ptr, _receivedBuffer, _receivedOffset, count);
            _recievedCount = count;
            _recieveTask.Start();
        }

        [System.Security.SecurityCritical]
        public override object InitializeLifetimeService()
        {
            // Registering only in the Initial state adds the shared sponsor once, when the lease
            // is first created.
            var lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.Register(PelredexSponsor.SharedSponsor);
            }
            return lease;
        }
    }
}
