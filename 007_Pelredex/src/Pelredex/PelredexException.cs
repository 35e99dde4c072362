/*
 * Public exception base for the library, plus a subclass whose default message says the server is
 * already running.
 */
using System;

namespace Pelredex
{
    public class PelredexException : Exception
    {
        public PelredexException()
            : base()
        {
        }

        public PelredexException(string msg)
            : base(msg)
        {
        }
    }

    public class ServerRunningPelredexException : PelredexException
    {
        public ServerRunningPelredexException() : base("Server is running already") { }
        
        public ServerRunningPelredexException(string msg) : base(msg) { }
    }
}
