/*
 * Name, last sync time and error message of an event collector.
 */
using System;

namespace Lanletec.Core.Interchange.EventSources
{
    public class EventCollectorDescription
    {
        public EventCollectorDescription()
        {
        }

        public EventCollectorDescription(string name)
        {
            // Only this constructor lower-cases; the Name setter stores values as given, and a
            // null name throws here.
            Name = name.ToLower();
        }

        public String Name { get; set; }
        public DateTime LastSync { get; set; }
        public String ErrorMessage { get; set; }
    }
}
