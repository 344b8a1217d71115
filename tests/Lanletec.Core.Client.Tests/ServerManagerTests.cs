/*
 * Checks which API, method, resource and parameters each ServerManager call hands to the
 * connector, by reading the call FakeConnector recorded last. No reply is set up, so only the
 * outgoing request is compared.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.Events;
using Xunit;

namespace Lanletec.Core.Client.Tests
{
    public class ServerManagerTests
    {
        private readonly FakeConnector _connector = new FakeConnector();
        private readonly ServerManager _manager;

        public ServerManagerTests()
        {
            // xUnit creates a new instance for each test, so every test starts with a
            // FakeConnector that has recorded nothing.
            _manager = new ServerManager(_connector, new FakeSettings());
        }

        [Fact]
        public void AdminCallsGoToTheAdminApiAndReportCallsToTheReportsApiOfTheConfiguredServer()
        {
            // Admin and report calls go to two base addresses on the same configured server,
            // differing only in the last path segment.
            _manager.GetSources();
            Assert.Equal("https://srv.corp.example:8443/api/v1/admin/", _connector.Last.Address.ToString());
            Assert.Equal("EventSources", _connector.Last.Resource);

            var filter = new LogonEventsFilter { UserName = "jdoe" };
            _manager.GetDcLogonEventsCount(filter);
            Assert.Equal("https://srv.corp.example:8443/api/v1/reports/", _connector.Last.Address.ToString());
            Assert.Equal("POST DomainLogons/count", _connector.Last.Method + " " + _connector.Last.Resource);
            // The filter object is passed on as the request body itself, not copied into
            // parameters.
            Assert.Same(filter, _connector.Last.Body);
        }

        [Fact]
        public void FsConfigurationQuerySendsOnlyTheFiltersGivenButAlwaysThePage()
        {
            // The empty server name and the null fourth argument are left out of the parameters,
            // while skip 40 and take 20 are always sent, and the type is sent by its enum name.
            _manager.GetFsObjectsConfiguration("", "\\\\srv\\share", ObjectTypes.File, null, 40, 20);

            Assert.Equal(new Dictionary<string, string> { { "path", "\\\\srv\\share" }, { "type", "File" }, { "skip", "40" }, { "take", "20" } },
                _connector.Last.Parameters);
        }

        [Fact]
        public void CollectorsAreAddedAndRemovedByTheirSourceId()
        {
            // Both calls pass the source id as eventSourceId; removal names the collector by its
            // id, 12, not by its name.
            _manager.AddEventCollector(7, "dclogonscollector");
            Assert.Equal("POST EventCollectors", _connector.Last.Method + " " + _connector.Last.Resource);
            Assert.Equal(new Dictionary<string, string> { { "eventSourceId", "7" }, { "name", "dclogonscollector" } }, _connector.Last.Parameters);

            _manager.RemoveEventCollector(7, 12);
            Assert.Equal("DELETE EventCollectors", _connector.Last.Method + " " + _connector.Last.Resource);
            Assert.Equal(new Dictionary<string, string> { { "eventSourceId", "7" }, { "id", "12" } }, _connector.Last.Parameters);
        }

        [Fact]
        public void NewSourceIsPostedWithItsNameAndAType()
        {
            _manager.AddEventSources("ws1", EventSourceType.Computer);

            Assert.Equal("ws1", _connector.Last.Parameters["name"]);
            // The type is parsed back into the enum, so the test accepts any text that Enum.Parse
            // reads as Computer.
            Assert.Equal(EventSourceType.Computer, System.Enum.Parse(typeof(EventSourceType), _connector.Last.Parameters["type"]));
        }
    }
}
