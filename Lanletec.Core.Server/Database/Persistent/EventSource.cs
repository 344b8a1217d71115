/*
 * Event source record with a lowercased name, type, role flags, state, error text and its
 * collectors.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Server.Database.Persistent
{
    public class EventSource
    {
        public long Id { get; set; }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Lowercased like EventCollector.Name; null is not replaced, so assigning null
                // throws.
                _name = value.ToLower();
            }
        }

        public EventSourceType Type { get; set; }

        public EventSourceRoles Roles { get; set; }

        public EventSourceState State { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Virtual so that Entity Framework can lazy-load the collectors through its proxies.
        /// </summary>
        public virtual ICollection<EventCollector> EventCollectors { get; set; }

        public override string ToString()
        {
            // Used in log output; Type, Roles and the collectors are left out.
            return string.Format("[Name: '{0}', State: '{1}', ErrorMessage: '{2}']", Name, State, ErrorMessage);
        }
    }
}
