using System.Runtime.InteropServices;

namespace Pelredex.Subcore
{
    public partial class NSPipe
    {
        /// <summary>
        /// Hands one chunk to the port, which may live in another domain: the bytes are pinned and
        /// passed by address, and the port copies them before the call returns.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        private void SendToPort(byte[] buffer, int offset, int count)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                _port.Send(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset), count);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
