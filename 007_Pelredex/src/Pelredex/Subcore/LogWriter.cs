/*
 * Buffers log messages from any thread in a concurrent queue and writes them to a file from a
 * background SoftThread loop. Add and Close only enqueue a message or clear a flag, then call Set.
 * Main drains the queue and prefixes each line with a local timestamp. It then flushes, rotates
 * the file once it passes 10 MB, and awaits Wait before the next round. After Close, the loop ends
 * following one more pass, and a final drain writes anything queued since.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Pelredex.Subcore
{
    internal class LogWriter : SoftThread
    {
        private string _filePath;
        private ConcurrentQueue<string> _logQueue
            = new ConcurrentQueue<string>();
        /// <summary>
        /// Cleared by Close. Main checks it only after a full pass and a Wait, so the loop ends on
        /// its next wake-up rather than at once.
        /// </summary>
        private bool _running = true;

        internal LogWriter(string filePath)
        {
            _filePath = filePath;
        }

        internal void Add(string log)
        {
            _logQueue.Enqueue(log);
            // The message is queued before Set, so it is already present when the loop resumes
            // after Wait.
            Set();
        }

        internal void Close()
        {
            _running = false;
            Set();
        }

        internal override async Task Main()
        {
            StreamWriter writer = null;
            // Opened before the try, so if opening fails the exception leaves Main with no writer
            // to flush.
            FileStream stream = new FileStream(_filePath, FileMode.Append);
            try
            {
                writer = new StreamWriter(stream);
                string log;
                do
                {
                    // Every queued message is written, even after Close.
                    while (_logQueue.TryDequeue(out log))
                    {
                        await writer.WriteLineAsync(
                            "[" + DateTime.Now.ToString("s") + "] " + log);
                    }
                    await writer.FlushAsync();
                    // 10 * 1024 * 1024 = 10,485,760 bytes. The check runs after each flush, so a
                    // file can exceed this by one batch before it is rotated.
                    if (stream.Length > 10 * 1024 * 1024)
                    {
                        writer.Close();
                        writer = null;
                        int index = _filePath.LastIndexOf('.');
                        // For a path ending in "app.log" this gives "app-" plus the "s" timestamp
                        // with its colons removed, followed by ".log". The path must contain a
                        // '.', because an index of -1 makes Insert throw.
                        string newFile = _filePath.Insert(index, "-" + DateTime.Now.ToString("s").Replace(":", ""));
                        File.Move(_filePath, newFile);
                        stream = new FileStream(_filePath, FileMode.Append);
                        writer = new StreamWriter(stream);
                    }
                    await Wait();
                }
                while (_running);
                // Picks up messages enqueued between the last pass and the flag being seen as
                // false.
                while (_logQueue.TryDequeue(out log))
                {
                    await writer.WriteLineAsync(
                        "[" + DateTime.Now.ToString("s") + "] " + log);
                }
            }
            finally
            {
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }
        }
    }
}
