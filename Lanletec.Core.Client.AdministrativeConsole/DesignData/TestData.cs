/*
 * Builds a fixed, in-memory set of four event sources with collectors attached and exposes them
 * through read-only properties whose flags and type never change. Nothing is loaded from outside:
 * every value is set in the constructor, and SelectedItem always returns the first entry of the
 * same array that Sources returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Client.AdministrativeConsole.DesignData
{
    public class TestData
    {
        private readonly IEnumerable<EventSource> _sources;

        public TestData()
        {
            // The array is built once per instance, so Sources and SelectedItem share the same
            // objects. DateTime.Now is read here, so each LastSync records construction time. The
            // last two entries repeat id 2 and the same host name, so code keyed on id sees a
            // duplicate.
            _sources = new[]
            {
                new EventSource(0, "server.corp.example", EventSourceType.WindowsServer)
                {
                    // Only the first source carries a source-level error; the third source has a
                    // collector-level one instead.
                    ErrorMessage = "some error",
                    Collectors = new Collection<EventCollector> 
                    { 
                        new EventCollector{ Name = "dclogonscollector", LastSync = DateTime.Now}
                    }
                },
                new EventSource(1, "dc.corp.example", EventSourceType.WindowsServer)
                {
                    Collectors = new Collection<EventCollector> 
                    { 
                        new EventCollector{ Name = "dclogonscollector" }
                    }
                },
                new EventSource(2, "ws.corp.example", EventSourceType.WindowsServer)
                {
                    Collectors = new Collection<EventCollector> 
                    { 
                        new EventCollector{ Name = "objectaccesscollector", LastSync = DateTime.Now, ErrorMessage = "another error with long text about something happend sometimes" }
                    }
                },
                new EventSource(2, "ws.corp.example", EventSourceType.WindowsServer)
                {
                    Collectors = new Collection<EventCollector> 
                    { 
                        new EventCollector{ Name = "dclogonscollector", LastSync = DateTime.Now },
                        new EventCollector{ Name = "objectaccesscollector", LastSync = DateTime.Now }
                    }
                }
            };
        }


        /// <summary>
        /// Both flags are hard-wired to true, so the selected-item and loading states are always
        /// on.
        /// </summary>
        public bool IsItemSelected { get { return true; } }
        public bool IsDataLoading { get { return true; } }

        public EventSourceType Type { get { return EventSourceType.WindowsServer; } }
        /// <summary>
        /// First() returns the id 0 source here; it throws only on an empty sequence, which this
        /// constructor never builds.
        /// </summary>
        public EventSource SelectedItem { get { return _sources.First(); } }

        public IEnumerable<EventSource> Sources
        {
            get { return _sources; } 
        }
    }
}
