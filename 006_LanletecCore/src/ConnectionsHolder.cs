using System.Collections.Generic;

namespace Lanletec.Core
{
    /// <summary>
    /// The result of one connection attempt per server. Callers lock the holder while the lists are
    /// being filled.
    /// </summary>
    public class ConnectionsHolder
    {
        public ICollection<ConnectionContext> LiveConnections = new List<ConnectionContext>();

        public ICollection<BrokenConnectionContext> BrokenConnections = new List<BrokenConnectionContext>();
    }
}
