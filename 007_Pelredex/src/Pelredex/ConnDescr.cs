/*
 * Pools per-connection state. Each ConnDescr holds ids, socket, stream, port, pending command,
 * client info and its own receive buffer, and remembers the ConnDescrPool that created it.
 * GetDescr hands a descriptor out and creates more when the bag is empty. Release resets a
 * descriptor and returns it to its owning pool, and Close closes the stream first. On return, the
 * pool checks that the descriptor belongs to it and has the same buffer size.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using Pelredex.Commands;
using Pelredex.Subcore;

namespace Pelredex
{
    internal sealed class ConnDescr
    {
        #region Properties
        internal uint ClientId { get; set; }
        internal uint SessionId { get; set; }
        internal uint CertificateId { get; set; }
        internal Socket Socket { get; set; }
        internal Stream Stream { get; set; }
        internal NSPort Port { get; set; }
        internal bool IsNew { get; set; }
        internal PelredexCommand Command { get; set; }
        internal ClientInfo ClientInfo { get; set; }
        internal byte[] Buffer { get; private set; }
        internal int BufferSize { get; private set; } 
        #endregion

        #region Fields

        private ConnDescrPool _pool;
        
        #endregion

        #region Construction

        /// <summary>
        /// The buffer is allocated once per descriptor and reused across connections; IsNew starts
        /// true and is set back to true on every release.
        /// </summary>
        internal ConnDescr(int bufferSize, ConnDescrPool pool)
        {
            _pool = pool;
            BufferSize = bufferSize;
            Buffer = new byte[bufferSize];
            IsNew = true;
        } 
        #endregion

        internal bool Check(ConnDescrPool pool)
        {
            // Lets ReleaseDescr reject descriptors made by a different pool, or whose buffer
            // length differs from the pool's.
            return _pool == pool && _pool.BufferSize == BufferSize;
        }

        internal void Release()
        {
            // SessionId, Stream, Port, ClientInfo and the buffer contents are not reset here, so
            // whoever takes this descriptor next must set or overwrite them.
            Command = null;
            Socket = null;
            ClientId = 0;
            CertificateId = 0;
            IsNew = true;
            _pool.ReleaseDescr(this);
        }

        internal void Close()
        {
            // Stream is dereferenced directly, so it must be assigned before Close is called.
            Stream.Close();
            Release();
        }
    }

    internal sealed class ConnDescrPool
    {
        internal int BufferSize { get; private set; }
        private ConcurrentBag<ConnDescr> _descriptors;

        private const int INCREASE_SIZE = 8;

        internal ConnDescrPool(int bufferSize, int initialCapacity = 8)
        {
            this.BufferSize = bufferSize;
            _descriptors = new ConcurrentBag<ConnDescr>();
            for (int i = 0; i < initialCapacity; i++)
            {
                _descriptors.Add(new ConnDescr(BufferSize, this));
            }
        }

        internal ConnDescr GetDescr()
        {
            ConnDescr result;
            // On a miss, eight descriptors are added to the bag and a ninth, separate one is
            // returned, the same growth scheme as BufferPool.
            if (_descriptors.TryTake(out result))
                return result;

            for (int i = 0; i < INCREASE_SIZE; i++)
            {
                _descriptors.Add(new ConnDescr(BufferSize, this));
            }
            return new ConnDescr(BufferSize, this);
        }

        internal void ReleaseDescr(ConnDescr cd)
        {
            if (cd == null)
                throw new System.ArgumentNullException("Connection descriptor is null");
            if (!cd.Check(this))
                throw new System.ArgumentException("Connection descriptor is wrong");
            _descriptors.Add(cd);
        }
    }

}
