/*
 * Keeps event sources in two bindable lists, one for computers and one for services, reached
 * through a dictionary keyed by source type. Every public method takes the same lock. Update
 * reconciles the stored lists against a fresh collection of sources.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;

using Lanletec.Core.Common;
using Lanletec.Core.Internal.Storages;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Client {
    public class SourcesStorage : ISourcesStorage {
        #region Fields

        private readonly object _syncRoot = new object();

        private readonly BindableCollection<EventSource> _computersSources = new BindableCollection<EventSource>();
        private readonly BindableCollection<EventSource> _servicesSources = new BindableCollection<EventSource>();

        /// <summary>
        /// Only Computer and Service get an entry, so a source of any other type makes the indexer
        /// throw KeyNotFoundException in Add, Update or Get(type).
        /// </summary>
        private readonly Dictionary<EventSourceType, BindableCollection<EventSource>> _sources = new Dictionary<EventSourceType, BindableCollection<EventSource>>();

        #endregion
        public SourcesStorage() {  
            _sources[EventSourceType.Computer] = _computersSources;
            _sources[EventSourceType.Service] = _servicesSources;
        }

        #region ISourcesStorage Members

        public void Update(ICollection<EventSource> newSources) {
            lock (_syncRoot) {
                foreach (var list in _sources.Values) {
                    // Iterate over a snapshot because Remove changes the list during the loop.
                    var items = list.ToArray();
                    for (var i = 0; i < items.Length; i++) {
                        var source = items[i];
                        // With stored ids {1,2} and new ids {2,3}, source 1 is removed, source 2
                        // stays as the stored object after newSource.Update(source) and is taken
                        // out of the caller's newSources, and only source 3 is left to be added
                        // below.
                        var newSource = newSources.FirstOrDefault(x => x.Id == source.Id);
                        if (newSource == null) {
                            Remove(source.Id);
                        } else {  
                            newSource.Update(source);
                            newSources.Remove(newSource);
                        }
                    }
                }

                foreach (var newSource in newSources) {
                    _sources[newSource.Type].Add(newSource);
                }
            }
        }

        public void Add(EventSource source) {
            lock (_syncRoot) {
                var list = _sources[source.Type];
                // A duplicate id is checked only within the same type's list and is then ignored.
                if (list.All(x => x.Id != source.Id)) {
                    list.Add(source);
                }
            }
        }

        public void Clear() {
            lock (_syncRoot) {
                foreach (var list in _sources.Values) {
                    list.Clear();
                }
            }
        }

        public EventSource Get(long id) {
            lock (_syncRoot) {
                foreach (var list in _sources.Values) {
                    var item = list.FirstOrDefault(x => x.Id == id);
                    if (item != null) {
                        return item;
                    }
                }
            }

            return null;
        }

        public ICollection<EventSource> Get(EventSourceType type) {
            lock (_syncRoot) {
                // Returns the stored list itself, so the lock covers only the lookup, not the
                // caller's later use.
                return _sources[type];
            }
        }

        public void Remove(long id) {
            lock (_syncRoot) {
                // Get takes the same lock again; C# locks are reentrant, so this does not
                // deadlock.
                var source = Get(id);
                if (source != null) {
                    _sources[source.Type].Remove(source);
                }
            }
        }

        #endregion
    }
}
