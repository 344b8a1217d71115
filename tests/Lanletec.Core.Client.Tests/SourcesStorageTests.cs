/*
 * Checks the event source store: Update merges a new list into the stored sources by id, while Add
 * and Remove keep the lists read through Get by type in step with the lookup by id. xUnit makes a
 * new instance of the test class for each test, so each test starts with an empty SourcesStorage.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletec.Core.Interchange.EventSources;
using Xunit;

namespace Lanletec.Core.Client.Tests
{
    public class SourcesStorageTests
    {
        private readonly SourcesStorage _storage = new SourcesStorage();

        [Fact]
        public void UpdateKeepsKnownSourcesInPlaceWithTheNewDataDropsVanishedOnesAndAddsNewOnes()
        {
            var kept = new EventSource(1, "ws1", EventSourceType.Computer);
            _storage.Add(kept);
            _storage.Add(new EventSource(2, "ws2", EventSourceType.Computer));

            var changed = new EventSource(1, "ws1", EventSourceType.Computer) { ErrorMessage = "unreachable" };
            _storage.Update(new List<EventSource> { changed, new EventSource(3, "svc", EventSourceType.Service) });

            // Id 1 was stored before the update, so the object added first is still the one
            // returned, now carrying the new ErrorMessage. Id 2 was not in the new list, so it is
            // gone.
            Assert.Same(kept, _storage.Get(1));
            Assert.Equal("unreachable", kept.ErrorMessage);
            Assert.Null(_storage.Get(2));
            Assert.Equal(new long[] { 1 }, _storage.Get(EventSourceType.Computer).Select(x => x.Id));
            Assert.Equal(new long[] { 3 }, _storage.Get(EventSourceType.Service).Select(x => x.Id));
        }

        [Fact]
        public void AddIgnoresASecondSourceWithTheSameIdAndRemoveFindsItsList()
        {
            _storage.Add(new EventSource(1, "ws1", EventSourceType.Computer));
            // This is a second source with id 1 under another name. The first one, ws1, stays the
            // only stored entry.
            _storage.Add(new EventSource(1, "other", EventSourceType.Computer));
            Assert.Equal("ws1", _storage.Get(EventSourceType.Computer).Single().Name);

            _storage.Remove(1);
            Assert.Empty(_storage.Get(EventSourceType.Computer));
        }
    }
}
