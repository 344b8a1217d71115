/*
 * Records a server and port that could not be bound, with the exception raised, so callers can
 * report why no live connection exists.
 */
using System;

namespace Lanletec.Core
{
    public class BrokenConnectionContext
    {
        public string Server { get; private set; }

        public int Port { get; private set; }

        public Exception Error { get; private set; }

        public BrokenConnectionContext(string server, int port, Exception error)
        {
            Server = server;
            Port = port;
            Error = error;
        }
    }
}
