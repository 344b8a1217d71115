/*
 * Event source store read by id or by type, and changed by Add, Remove and Clear or by Update with
 * a collection.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Internal.Storages
{
    public interface ISourcesStorage
    {
        void Update(ICollection<EventSource> sources);

        void Add(EventSource source);

        void Clear();
        
        EventSource Get(long id);

        ICollection<EventSource> Get(EventSourceType type);

        void Remove(long id);
    }
}
