/*
 * Writes log entries to an Azure storage table from a dedicated background thread. SendMessage
 * queues an entry and signals the thread. The worker drains up to 100 queued entries into one
 * batch that shares a partition key, executes it, and waits on the event only when the batch was
 * not full. Close aborts the thread.
 */
using System.Collections.Concurrent;
using System.Security;
using System.Threading;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

namespace Pelredex.Logging
{
    [SecuritySafeCritical]
    internal class CloudLogger
    {
        private CloudTable _table;
        private Thread _thread;
        private ConcurrentQueue<LogEntity> _queue = new ConcurrentQueue<LogEntity>();
        private AutoResetEvent _wait = new AutoResetEvent(false);

        internal CloudLogger(CloudTable table)
        {
            _thread = new Thread(new ThreadStart(Main));
            _table = table;
            _thread.Start();
        }

        internal void SendMessage(LogEntity log)
        {
            _queue.Enqueue(log);
            _wait.Set();
        }

        internal void Main()
        {
            // work loop
            while (true)
            {
                // Storage failures are caught per pass so the loop keeps running; the entries of a
                // failed batch are already dequeued and are not sent again.
                try
                {
                    LogEntity log = null;
                    int number = 0;
                    TableBatchOperation batch = new TableBatchOperation();
                    // Each pass takes a fresh partition key from the current tick count, because
                    // one table batch may only hold rows of a single partition.
                    string partitionKey = System.DateTime.Now.Ticks.ToString();
                    while (number < 100 && _queue.TryDequeue(out log))
                    {
                        log.PartitionKey = partitionKey;
                        // Row keys are the two-digit batch positions 00 to 99, so they are unique
                        // within the batch and sort in insertion order.
                        log.RowKey = number.ToString("D2");
                        batch.Insert(log);
                        ++number;
                    }
                    if (number > 0)
                        _table.ExecuteBatch(batch);
                    // A full batch loops straight back for more. If Set was called while entries
                    // were being drained, the AutoResetEvent is still signalled and WaitOne
                    // returns at once, so a queued entry does not sit waiting for a later message.
                    if (number < 100)
                        _wait.WaitOne();
                }
                catch (StorageException)
                {

                }
            }
        }

        internal void Close()
        {
            _thread.Abort();
        }

    }
}
