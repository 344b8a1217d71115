/*
 * Runs directory-backed jobs against the server the collection fixture started: event source
 * registration, role classification and cascading deletion, the groups-and-users reports and the
 * licence user count. Requests go through the Api helpers (Send, Get, Read), while some steps
 * reach the server's parts through IoC or write rows directly with a database Context. The first
 * test deletes both sources it made, so it leaves no event sources behind.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Interchange.Reports;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventCollectors;
using Lanletec.Core.Internal.Reports;
using Lanletec.Core.Server.Database;
using Newtonsoft.Json;
using Xunit;
using static Lanletec.Core.Server.Tests.Api;

namespace Lanletec.Core.Server.Tests
{
    /// <summary>
    /// The jobs that rest on the directory, on the shipped one (lanletec.test), over HTTPS to the
    /// server the fixture started.
    /// </summary>
    [Collection("Server")]
    public class DirectoryJobsTests
    {
        /// <summary>
        /// Polls read every 200 ms until done accepts the result or 30 seconds pass, and returns
        /// the last result either way. A timeout therefore shows up as a failing assertion in the
        /// caller rather than as an exception here.
        /// </summary>
        private static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            var watch = Stopwatch.StartNew();
            var result = read();
            while (!done(result) && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(200);
                result = read();
            }
            return result;
        }

        [Fact]
        public void EventSourcesAreClassifiedRefusedAndDeletedWithTheirCollectorsAndEvents()
        {
            // A source stored while its roles were unknown gets them from the directory at start,
            // before its collection starts.
            var dc = IoC.Get<IDatabaseManager>().AddEventSource(new EventSourceDescription("dc1.lanletec.test", EventSourceType.Computer, EventSourceRoles.None));
            IoC.Get<ComputerEventSourceManager>().Update();
            IoC.Get<IEventsCollectorsManager>().Start(dc.Id);
            Assert.Equal(EventSourceRoles.DomainController, Get<EventSource>("admin/EventSources?id=" + dc.Id).Roles);

            // The short name WS1 is resolved through the directory. The stored name is the
            // lower-case fully qualified one, and the returned source already carries its role.
            var ws = Read<EventSource>(Send(HttpMethod.Post, "admin/EventSources?name=WS1&type=Computer"));
            Assert.Equal("ws1.lanletec.test", ws.Name);
            Assert.Equal(EventSourceRoles.Workstation, ws.Roles);
            Assert.Contains("Can't resolve computer 'ws9'", Send(HttpMethod.Post, "admin/EventSources?name=ws9&type=Computer"));
            // dc1 resolves to the same fully qualified name as the source added above, so the
            // duplicate is caught after resolution, not by the raw name.
            Assert.Contains("Event source 'dc1.lanletec.test' already registered", Send(HttpMethod.Post, "admin/EventSources?name=dc1&type=Computer"));
            // Neither refused request stored a source, which leaves only dc1 and ws1.
            Assert.Equal(2, Get<EventSource[]>("admin/EventSources").Length);

            Send(HttpMethod.Post, "admin/EventCollectors?eventSourceId=" + dc.Id + "&name=dclogonscollector");
            // Counts the source's collectors and DC logon rows through a new Context on each call,
            // so it sees what other contexts have committed.
            Func<int[]> rows = () =>
            {
                using (var context = new Context())
                {
                    return new[] { context.EventCollectors.Count(x => x.EventSourceId == dc.Id), context.DcLogonEvents.Count(x => x.EventSourceId == dc.Id) };
                }
            };
            using (var context = new Context())
            {
                // A logon row is written directly so that the deletion below has an event to
                // remove along with the collector.
                context.DcLogonEvents.Add(new Database.Persistent.DcLogonEvent { EventSourceId = dc.Id, Time = DateTime.UtcNow, UserName = "alice" });
                context.SaveChanges();
            }
            Assert.DoesNotContain(0, rows());

            Send(HttpMethod.Delete, "admin/EventSources?id=" + dc.Id);
            Send(HttpMethod.Delete, "admin/EventSources?id=" + ws.Id);
            Assert.Empty(Get<EventSource[]>("admin/EventSources"));
            Assert.Equal(new[] { 0, 0 }, rows());
        }

        [Fact]
        public void GroupsAndUsersReportsShowTheDirectory()
        {
            Send(HttpMethod.Post, "reports/GroupsAndUsers/rebuild");
            var reports = WaitFor(() => Get<AdObjectsReport[]>("reports/GroupsAndUsers"), x => x.All(r => r.State == State.Ready));
            // The cast assumes each report is a flat one, and Single fails if the id is absent.
            Func<string, string[]> items = id => ((AdObjectsFlatReport)reports.Single(x => x.Id == id)).Items.Select(x => x.Name).ToArray();

            Assert.Equal(new[] { "empty" }, items("EmptyGroups"));
            Assert.Equal(new[] { "bob" }, items("DisabledUsers"));
            Assert.DoesNotContain("sales", items("GroupsWithoutManagers"));
            Assert.Equal("carol", Get<AdObjectsFlatReport>("reports/GroupsAndUsers?id=LockedOutUser").Items.Single().Name);
            // An unknown report id comes back as the JSON literal null, while a rebuild of one
            // returns an empty body.
            Assert.Equal("null", Send(HttpMethod.Get, "reports/GroupsAndUsers?id=NoSuchReport"));
            Assert.Equal("", Send(HttpMethod.Post, "reports/GroupsAndUsers/rebuild?id=NoSuchReport"));
            // dave is in Sales through SalesManagers.
            Assert.Equal(new[] { "alice", "dave" }, IoC.Get<IGroupsAndUsersReportsManager>().GetUsersByGroupName("Sales").Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void GroupReporterLicenceCountsTheEnabledUsers()
        {
            // Administrator, alice, carol and dave; bob is disabled.
            Assert.Equal(4, Get<LicenseInfo>("admin/Licenses?product=" + Uri.EscapeDataString("CysaNor Group Reporter")).AvailableUsers);
        }
    }
}
