using System.Runtime.InteropServices;

namespace Pelredex.Subcore
{
    public partial class NSPort
    {
        /// <summary>
        /// Passes received bytes to the pipe by address; the pipe copies them into its own buffer
        /// before the call returns.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        private void ReceiveCompleted(byte[] buffer, int count)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                _pipe.Received(handle.AddrOfPinnedObject(), count);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
