/*
 * Recycles byte arrays of one fixed size through a thread-safe bag. The constructor pre-fills the
 * bag, GetBuffer takes an array or grows the bag, and ReturnBuffer puts arrays back up to a cap.
 */
using System.Collections.Concurrent;

namespace Pelredex
{
    internal class BufferPool
    {
        #region Fields

        private ConcurrentBag<byte[]> _buffers = new ConcurrentBag<byte[]>();

        #endregion

        #region Properties

        private int _bufferSize;

        private const int INCREASE_SIZE = 8;
        private const int MAX_SIZE = 128;

        #endregion

        #region Constructor

        internal BufferPool(int size, int initialCount = 8)
        {
            _bufferSize = size;
            for (int i = 0; i < initialCount; ++i)
                _buffers.Add(new byte[_bufferSize]);
        }

        #endregion

        #region Procedures

        internal byte[] GetBuffer()
        {
            byte[] buffer;
            // On a miss, eight fresh buffers go into the bag for later callers and a separate new
            // one is returned, so one empty take allocates nine arrays.
            if (_buffers.TryTake(out buffer))
                return buffer;

            for (int i = 0; i < INCREASE_SIZE; ++i )
                _buffers.Add(new byte[_bufferSize]);
            return new byte[_bufferSize];
        }

        internal void ReturnBuffer(byte[] buffer)
        {
            // Only arrays of the pool's own length are accepted, so every buffer that GetBuffer
            // hands out has the same size.
            if (buffer.Length != _bufferSize)
                throw new System.ArgumentException("Wrong buffer size: " + buffer.Length + ". Needs: " + _bufferSize);

            // Once the bag holds 128 buffers, further returns are not kept and are left to the
            // garbage collector.
            if (_buffers.Count < MAX_SIZE)
                _buffers.Add(buffer);
        }

        #endregion
    }
}
