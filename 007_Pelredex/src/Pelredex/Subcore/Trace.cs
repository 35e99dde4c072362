/*
 * Sends each logged message to an optional callback and to an optional background log file writer.
 * Either or both may be unset, in which case that output is skipped.
 */
using System.Diagnostics;

namespace Pelredex.Subcore
{
    internal static class Trace
    {
        private static LoggingCallback _logging;
        private static LogWriter _writer;

        internal static void SetMessageCallback(LoggingCallback logging)
        {
            _logging = logging;
        }

        internal static void SetLogFile(string filePath)
        {
            // The writer's loop starts at once, so messages passed to LogWrite from here on are
            // queued for filePath.
            _writer = new LogWriter(filePath);
            _writer.Start();
        }

        internal static void CloseLogFile()
        {
            if (_writer != null)
            {
                // Close lets the writer drain what is already queued before its loop ends.
                _writer.Close();
            }
        }

        internal static void LogWrite(string message)
        {
            if (_logging != null)
            {
                _logging(message);
            }
            if (_writer != null)
            {
                _writer.Add(message);
            }
        }
    }
}
