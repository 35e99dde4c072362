using System;
using System.IO;

namespace OpenItem
{
    /// <summary>
    /// The add-in's connection class; here only its log, which the listener and the engine
    /// factory write to.
    /// </summary>
    public partial class Connect
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Appends one line to OpenItem.log in the user's temporary folder. Callers on several
        /// threads share the file, so writes are serialized.
        /// </summary>
        public static void LogToFile(string message)
        {
            string path = Path.Combine(Path.GetTempPath(), "OpenItem.log");
            lock (logLock)
            {
                File.AppendAllText(path, message + Environment.NewLine);
            }
        }
    }
}

// The DSL's namespace, which DrabeRenFactory imports; it holds nothing the add-in uses.
namespace Pelredex.TorlaVo.Dsl
{
}
