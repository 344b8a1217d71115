/*
 * Runs the event collection jobs end to end. Each test adds event sources and collectors through
 * the admin API, then waits for a collector's last sync time to reach an expected time before
 * querying the reports API. Collector polls a source's single collector for up to 20 seconds and
 * returns it whether or not the condition was met, so WaitForSync asserts the outcome itself.
 * Everything a test adds is deleted in finally blocks, so later tests start from the same state.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Internal.EventCollectors;
using Newtonsoft.Json;
using Xunit;
using static Lanletec.Core.Server.Tests.Api;

namespace Lanletec.Core.Server.Tests
{
    /// <summary>
    /// The event collection jobs over HTTPS, on the shipped directory and the sample logs of dc1 and
    /// fs1 (ws1 has none). Each test removes the sources, settings and paths it adds.
    /// </summary>
    [Collection("Server")]
    public class CollectorJobsTests
    {
        private const string TrackOnly = "TrackOnlyConfiguredFileSystemPaths";
        /// <summary>
        /// Posts a new Computer source and reads the stored source, with its id, back from the
        /// reply.
        /// </summary>
        private static EventSource AddSource(string name) => Read<EventSource>(Send(HttpMethod.Post, "admin/EventSources?name=" + name + "&type=Computer"));

        /// <summary>
        /// Returns the raw reply: the collector's JSON when it is added, otherwise the error text
        /// the tests match.
        /// </summary>
        private static string AddCollector(EventSource source, string name) => Send(HttpMethod.Post, "admin/EventCollectors?eventSourceId=" + source.Id + "&name=" + name);

        private static EventCollector Collector(EventSource source, Func<EventCollector, bool> done)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            EventCollector collector;
            // The source is read again each round. Single fails if the source holds anything but
            // exactly one collector.
            while (!done(collector = Get<EventSource>("admin/EventSources?id=" + source.Id).Collectors.Single()) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            return collector;
        }

        /// <summary>
        /// AdjustToUniversal turns a time given with Z or an offset into UTC, so it compares with
        /// LastSync converted to UTC.
        /// </summary>
        private static DateTime Utc(string time) => DateTime.Parse(time, null, System.Globalization.DateTimeStyles.AdjustToUniversal);

        private static bool SyncedTo(EventCollector collector, string time) => collector.LastSync.ToUniversalTime() == Utc(time);

        private static void WaitForSync(EventSource source, string time) => Assert.True(SyncedTo(Collector(source, x => SyncedTo(x, time)), time));

        /// <summary>
        /// A filter is sent as the JSON body of a POST, and "{}" sends no criteria.
        /// </summary>
        private static DcLogonEvent[] Logons(string filter) => Read<DcLogonEvent[]>(Send(HttpMethod.Post, "reports/DomainLogons/all", filter));

        /// <summary>
        /// The count reply is a plain number in text.
        /// </summary>
        private static long LogonsCount(string filter) => long.Parse(Send(HttpMethod.Post, "reports/DomainLogons/count", filter));

        [Fact]
        public void CollectorsRunWithinTheTrialQuotasKeepTheirErrorsGoOnAfterARestartAndAreDeleted()
        {
            var sources = new[] { AddSource("dc1"), AddSource("FS1.lanletec.test"), AddSource("ws1") };
            var dc = sources[0];
            var fs = sources[1];
            var ws = sources[2];
            try
            {
                // A collector that is added comes back with its name in quotes.
                Assert.Contains("\"dclogonscollector\"", AddCollector(dc, "dclogonscollector"));
                Assert.Contains("\"objectaccesscollector\"", AddCollector(fs, "objectaccesscollector"));
                // The ws1 collector is accepted and takes the trial's workstation place, though
                // its computer cannot be reached.
                var wsCollector = Read<EventCollector>(AddCollector(ws, "dclogonscollector"));
                // The trial watches one domain controller, one workstation and one file server.
                Assert.Contains("Logon Reporter: You have exceeded the number of monitored computers allowed with a trial license", AddCollector(fs, "dclogonscollector"));
                // A second collector of each kind on another computer is refused with that
                // product's trial quota message.
                Assert.Contains("File System Auditor: You have exceeded the number of monitored computers allowed with a trial license", AddCollector(ws, "objectaccesscollector"));

                WaitForSync(dc, "2026-03-10T10:20:01Z");
                // The file server's sync time depends on the paths configured (see the file accesses test).
                Assert.Equal(2026, Collector(fs, x => x.LastSync.Year == 2026).LastSync.Year);
                // ws1 cannot be reached, so its collector keeps the RPC error as ErrorMessage
                // instead of syncing.
                var failed = Collector(ws, x => !string.IsNullOrEmpty(x.ErrorMessage));
                Assert.Contains("The RPC server is unavailable ('ws1.lanletec.test'", failed.ErrorMessage);
                Assert.Equal(7, LogonsCount("{}"));

                // A collector of no known class is refused but stays stored; at a start it is left
                // out, and the collectors after it start.
                Assert.Contains("No binding named 'nosuchcollector'", AddCollector(dc, "nosuchcollector"));

                // As at the service's start, the stored collectors start again and read on from
                // their sync times: nothing is read twice.
                Func<string> counts = () => Send(HttpMethod.Post, "reports/DomainLogons/count", "{}") + "," + Send(HttpMethod.Post, "reports/ObjectAccesses/count", "{}");
                // Logon and object access counts are joined into one string, taken before the
                // restart.
                var before = counts();
                var collectors = IoC.Get<IEventsCollectorsManager>();
                collectors.Stop();
                collectors.Start();
                // The 2-second pause gives the restarted collectors time to read. Equal counts
                // afterwards mean no event was stored twice.
                Thread.Sleep(2000);
                Assert.Equal(before, counts());

                // Deleting a collector answers an empty body. That frees the place ws1 held, so
                // fs1 now gets the logon collector that was refused earlier.
                Assert.Equal("", Send(HttpMethod.Delete, "admin/EventCollectors?eventSourceId=" + ws.Id + "&id=" + wsCollector.Id));
                Assert.Empty(Get<EventSource>("admin/EventSources?id=" + ws.Id).Collectors);
                Assert.Contains("\"dclogonscollector\"", AddCollector(fs, "dclogonscollector"));
            }
            finally
            {
                // The sources are deleted even when an assertion fails, so they do not linger into
                // later tests.
                foreach (var source in sources)
                {
                    Send(HttpMethod.Delete, "admin/EventSources?id=" + source.Id);
                }
            }
        }

        [Fact]
        public void DomainLogonsOfTheSampleLogAnswerTheirFiltersAndPages()
        {
            var dc = AddSource("dc1");
            try
            {
                AddCollector(dc, "dclogonscollector");
                WaitForSync(dc, "2026-03-10T10:20:01Z");

                var all = Logons("{}");
                // The sample log holds seven logons. The first is checked field by field, with the
                // SID and names stored lower case.
                Assert.Equal(new[] { "alice", "carol", "dave", "alice", "administrator", "bob", "alice" }, all.Select(x => x.UserName));
                var logon = all[0];
                Assert.Equal(new object[] { LogonEventType.Logon, true, "lanletec.test", "s-1-5-21-1111111111-2222222222-3333333333-1103", "fs1", "127.0.1.11", "ws1", "127.0.1.12" },
                    new object[] { logon.Type, logon.IsSuccessful, logon.UserDomain, logon.UserSid, logon.TargetComputerName, logon.TargetComputerIp, logon.SourceComputerName, logon.SourceComputerIp });
                Assert.Equal(Utc("2026-03-10T10:20:01Z"), logon.Time.ToUniversalTime());
                Assert.Equal(7, LogonsCount("{}"));

                Func<string, string> users = filter => string.Join(",", Logons(filter).Select(x => x.UserName));
                Assert.Equal("carol,dave,alice", users("{'From':'2026-03-05T00:00:00Z','To':'2026-03-09T08:05:30Z'}"));
                // From and To accept offsets: the same window written at +01:00 counts the same
                // three logons.
                Assert.Equal(3, LogonsCount("{'From':'2026-03-05T01:00:00+01:00','To':'2026-03-09T09:05:30+01:00'}"));
                // User and computer names match regardless of case: ALICE finds alice, and FS1
                // finds fs1.
                Assert.Equal("alice,alice,alice", users("{'UserName':'ALICE'}"));
                Assert.Equal("alice,alice", users("{'TargetComputerName':'FS1'}"));
                Assert.Equal("alice,administrator", users("{'Type':1}"));
                Assert.Equal("carol,bob", users("{'IsSuccessful':false}"));
                // Outside business hours means before 8:00 or from 18:00 local time, or any time
                // at a weekend. The server must pick the same logons.
                var outside = all.Where(x => { var t = x.Time.ToLocalTime(); return t.Hour < 8 || t.Hour >= 18 || t.DayOfWeek == DayOfWeek.Saturday || t.DayOfWeek == DayOfWeek.Sunday; });
                Assert.Equal(string.Join(",", outside.Select(x => x.UserName)), users("{'NonBusinessHours':true}"));
                // Members of a group, through the groups report: Sales holds alice and, through
                // SalesManagers, dave.
                Assert.Equal("alice,dave,alice,alice", users("{'IncludeMembers':{'Groups':['Sales']}}"));
                // A group without members matches no logon.
                Assert.Equal(0, LogonsCount("{'IncludeMembers':{'Groups':['Empty']}}"));
                // Skip 2 and Take 3 return the third to fifth logons of the full list, while the
                // count ignores paging and stays 7.
                Assert.Equal("dave,alice,administrator", users("{'Skip':2,'Take':3}"));
                Assert.Equal(7, LogonsCount("{'Skip':2,'Take':3}"));
            }
            finally
            {
                Send(HttpMethod.Delete, "admin/EventSources?id=" + dc.Id);
            }
        }

        [Fact]
        public void FileAccessesLeaveOutExcludedNamesAndWhenAskedPathsNotConfigured()
        {
            // Saves the setting and the existing path ids so that finally can restore them. If no
            // value comes back, False is assumed.
            var trackOnly = Get<string>("admin/Configuration?name=" + TrackOnly) ?? "False";
            var paths = Get<FsObject[]>("admin/FsConfiguration").Select(x => x.Id).ToList();
            // Only the Public share is configured for this test.
            Send(HttpMethod.Post, "admin/FsConfiguration?id=-1&server=fs1.lanletec.test&path=%5C%5Cfs1%5CPublic&localPath=D:%5CShares%5CPublic&type=1&auditRights=6");
            try
            {
                // The collection runs twice, with tracking limited to configured paths and
                // without, each time on a freshly added source.
                foreach (var only in new[] { false, true })
                {
                    Send(HttpMethod.Post, "admin/Configuration?name=" + TrackOnly + "&value=" + only);
                    var fs = AddSource("FS1.lanletec.test");
                    try
                    {
                        AddCollector(fs, "objectaccesscollector");
                        // The sync time depends on the setting: with tracking limited, the
                        // collector stops at an earlier event.
                        WaitForSync(fs, only ? "2026-03-09T10:30:00.5Z" : "2026-03-10T19:45:00Z");
                        var names = Read<ObjectAccessEvent[]>(Send(HttpMethod.Post, "reports/ObjectAccesses/all", "{}")).Select(x => x.Name).ToArray();
                        // With tracking limited, only names under the configured Public share
                        // remain. Without it, other shares and D:\Temp show up too. q1.xlsx
                        // appears twice, once for each of two events.
                        var expected = only
                            ? new[] { @"D:\Shares\Public\Reports", @"D:\Shares\Public\Reports\q1.xlsx", @"D:\Shares\Public\Reports\q1.xlsx" }
                            : new[] { @"D:\Shares\HR\policy.pdf", @"D:\Shares\Public\Reports", @"D:\Shares\HR\Reviews\dave.docx", @"D:\Temp\notes.txt",
                                      @"D:\Shares\HR\salaries.xlsx", @"D:\Shares\Public\Reports\q1.xlsx", @"D:\Shares\Public\Reports\q1.xlsx" };
                        Assert.Equal(expected, names);
                        // The count endpoint agrees with the number of names listed.
                        Assert.Equal(expected.Length, long.Parse(Send(HttpMethod.Post, "reports/ObjectAccesses/count", "{}")));
                    }
                    finally
                    {
                        Send(HttpMethod.Delete, "admin/EventSources?id=" + fs.Id);
                    }
                }
            }
            finally
            {
                // Puts back the setting as it was before the test.
                Send(HttpMethod.Post, "admin/Configuration?name=" + TrackOnly + "&value=" + trackOnly);
                // Deletes only the paths whose ids were not there before the test.
                foreach (var added in Get<FsObject[]>("admin/FsConfiguration").Where(x => !paths.Contains(x.Id)))
                {
                    Send(HttpMethod.Delete, "admin/FsConfiguration?id=" + added.Id);
                }
            }
        }
    }
}
