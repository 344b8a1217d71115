/*
 * Stored event source that adds a numeric Id and its collectors to the description; each
 * constructor starts Collectors as an empty list.
 */
using System.Collections.Generic;

namespace Lanletec.Core.Interchange.EventSources
{
    public class EventSource : EventSourceDescription
    {
        public EventSource()
        {
            Collectors = new List<EventCollector>();
        }

        /// <summary>
        /// Without roles, the source is created with EventSourceRoles.None; the name is kept as
        /// given, not lower-cased.
        /// </summary>
        public EventSource(long id, string name, EventSourceType type)
            : base(name, type, EventSourceRoles.None)
        {
            Id = id;
            Collectors = new List<EventCollector>();
        }

        public EventSource(long id, string name, EventSourceType type, EventSourceRoles roles)
            : base(name, type, roles)
        {
            Id = id;
            Collectors = new List<EventCollector>();
        }

        public long Id { get; set; }
        public ICollection<EventCollector> Collectors { get; set; }
    }
}
