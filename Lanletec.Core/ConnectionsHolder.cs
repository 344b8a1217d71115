using System.Collections.Concurrent;

namespace Lanletec.Core
{
    /// <summary>
    /// The result of one connection attempt per server. Keeps live and broken connections apart;
    /// the concurrent bags allow adding from several threads without locking.
    /// </summary>
    public class ConnectionsHolder
    {
        public ConnectionsHolder()
        {
            LiveConnections = new ConcurrentBag<ConnectionContext>();
            BrokenConnections = new ConcurrentBag<BrokenConnectionContext>();
        }

        public ConcurrentBag<ConnectionContext> LiveConnections { get; set; }
        public ConcurrentBag<BrokenConnectionContext> BrokenConnections { get; set; }
    }
}
