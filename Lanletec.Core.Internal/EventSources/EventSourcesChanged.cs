/*
 * Event arguments listing the event sources that were added and deleted, with a ToString that
 * joins both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Internal.EventSources
{
    public class EventSourcesChanged : EventArgs
    {
        /// <summary>
        /// Both lists start empty so ToString works before they are set; with nothing added or
        /// deleted it gives "New sources: , Deleted sources: ".
        /// </summary>
        public EventSourcesChanged()
        {
            Added = new EventSource[0];
            Deleted = new EventSource[0];
        }

        public IEnumerable<EventSource> Added { get; set; }
        public IEnumerable<EventSource> Deleted { get; set; }

        public override string ToString()
        {
            return $"New sources: {string.Join(", ", Added.Select(x => x.ToString()))}, Deleted sources: {string.Join(", ", Deleted.Select(x => x.ToString()))}";
        }
    }
}
