/*
 * Exercises the event collection rules through the running server's parts. These are merging
 * repeated logons, pairing ticket requests into logons, paging a collector's reads by its session
 * limit, renaming a collector row, and filtering file accesses by folder and excluded name. Each
 * test that needs a source gets a fresh one from WithSource, which also hands it a log file path
 * to write; collectors read that file, and results come back through Logons, which pins the query
 * window around Start. Collectors are stopped in finally blocks before WithSource deletes the
 * source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using CysaNor.Core.Server.EventCollectors;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.Principals;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.AD;
using Lanletec.Core.Internal.Configuration;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.Events;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Server.Communication.Access;
using Lanletec.Core.Server.EventCollectors;
using Xunit;
using DcLogonEvent = Lanletec.Core.Internal.Events.DcLogonEvent;
using ObjectAccessEvent = Lanletec.Core.Internal.Events.ObjectAccessEvent;

namespace Lanletec.Core.Server.Tests
{
    /// <summary>
    /// The rules event collection rests on, through the running server's own parts. Logs of the
    /// tests' own go beside the sample logs, under a computer name of their own, and the events
    /// stay within 2031 so that the reports can be narrowed to them.
    /// </summary>
    [Collection("Server")]
    public class EventRulesTests
    {
        /// <summary>
        /// Domain SID prefix; the event builders append a RID to form account SIDs.
        /// </summary>
        private const string Sid = "S-1-5-21-1111111111-2222222222-3333333333-";
        /// <summary>
        /// Every event time is an offset from this UTC instant.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2031, 1, 6, 10, 0, 0, DateTimeKind.Utc);
        private static IDatabaseManager Database => IoC.Get<IDatabaseManager>();

        /// <summary>
        /// Builds one event record followed by a newline. Each data argument is split at its first
        /// '=' into the Data name and value, so values may themselves contain '='. Only the value
        /// is XML-escaped. The time gets a literal Z with no conversion, so callers pass UTC times,
        /// as every caller here does.
        /// </summary>
        private static string Event(int id, string computer, DateTime time, params string[] data) =>
            "<Event xmlns=\"http://schemas.microsoft.com/win/2004/08/events/event\"><System><EventID>" + id + "</EventID><TimeCreated SystemTime=\""
            + time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"/><Computer>" + computer + "</Computer></System><EventData>"
            + string.Concat(data.Select(x => "<Data Name=\"" + x.Split('=')[0] + "\">" + SecurityElement.Escape(x.Substring(x.IndexOf('=') + 1)) + "</Data>"))
            + "</EventData></Event>\n";

        private static string Tgt(string computer, int second, string user, string rid, string ip) =>
            Event(4768, computer, Start.AddSeconds(second), "TargetUserName=" + user, "TargetDomainName=LANLETEC", "TargetSid=" + Sid + rid, "ServiceName=krbtgt",
                "ServiceSid=" + Sid + "502", "TicketOptions=0x40810010", "Status=0x0", "TicketEncryptionType=0x12", "PreAuthType=2", "IpAddress=::ffff:" + ip);

        private static string Service(string computer, int second, string user, string service, string ip) =>
            Event(4769, computer, Start.AddSeconds(second), "TargetUserName=" + user + "@LANLETEC.TEST", "TargetDomainName=LANLETEC.TEST", "ServiceName=" + service,
                "ServiceSid=" + Sid + "1001", "TicketOptions=0x40810000", "TicketEncryptionType=0x12", "IpAddress=::ffff:" + ip);

        /// <summary>
        /// Always for account limit. The minute and millisecond offsets let the limit test put
        /// several events on one instant or just after it, and ip lets them differ.
        /// </summary>
        private static string Failure(string computer, int minute, int millisecond = 0, string ip = "127.0.1.12") =>
            Event(4771, computer, Start.AddMinutes(minute).AddMilliseconds(millisecond), "TargetUserName=limit", "TargetSid=" + Sid + "1104", "ServiceName=krbtgt/LANLETEC.TEST",
                "TicketOptions=0x40810010", "Status=0x18", "PreAuthType=2", "IpAddress=::ffff:" + ip);

        /// <summary>
        /// A source of its own with a log of its own, handed to the test and removed after it.
        /// </summary>
        private static void WithSource(Action<EventSource, string> test)
        {
            // A random suffix keeps each test's source name and log folder apart from the others
            // and from earlier runs.
            var name = "rules-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eventlogs", name);
            Directory.CreateDirectory(folder);
            var source = Database.AddEventSource(new EventSourceDescription(name, EventSourceType.Computer, EventSourceRoles.None));
            try
            {
                test(source, Path.Combine(folder, "Security.xml"));
            }
            finally
            {
                // Runs even when the test fails, so no source or log folder outlives it.
                Database.DeleteEventSource(source.Id);
                Directory.Delete(folder, true);
            }
        }

        private static void WaitForSync(EventsCollector collector, DateTime time)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            // Waits for an exact match, so the collector's sync time must land on the given event
            // time, not merely pass it. It polls every 50 ms for at most 20 seconds, then asserts,
            // which reports the actual value on timeout.
            while (collector.LastSync != time && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(time, collector.LastSync);
        }

        private static IEnumerable<Interchange.Events.DcLogonEvent> Logons(LogonEventsFilter filter)
        {
            // Overwrites any dates the caller set, narrowing the query to one day either side of
            // Start.
            filter.From = Start.AddDays(-1);
            filter.To = Start.AddDays(1);
            return IoC.Get<IEventsManager>().GetDomainLogonEvents(filter);
        }

        /// <summary>
        /// The collectors' settings with a session limit of two events and no second pass.
        /// </summary>
        private class LimitedSettings : ISettingsManager
        {
            private readonly ISettingsManager _settings = IoC.Get<ISettingsManager>();

            /// <summary>
            /// A new list on every read, holding only the DC logon collector's settings. Every
            /// other setting comes from the shipped manager.
            /// </summary>
            public IList<ICollectorSettings> Collectors => new List<ICollectorSettings> { new CollectorSettings("dclogonscollector", 2, TimeSpan.FromHours(1), null) };
            public ICommonCollectorsSettings CommonCollectorsSettings => _settings.CommonCollectorsSettings;
            public int AdminApiPort => _settings.AdminApiPort;
            public string AdminName => _settings.AdminName;
            public SecureString AdminPassword => _settings.AdminPassword;
        }

        [Fact]
        public void EventIdsBecomeTheQueryFilter()
        {
            // Several IDs are each parenthesised and joined with or inside one more pair. A single
            // ID gets one pair, and no IDs give an empty string.
            Assert.Equal("((EventID=4768) or (EventID=4769) or (EventID=4771))", EventsCollector.EventIdsToSearchQuery(new[] { 4768, 4769, 4771 }));
            Assert.Equal("(EventID=4663)", EventsCollector.EventIdsToSearchQuery(new[] { 4663 }));
            Assert.Equal("", EventsCollector.EventIdsToSearchQuery(new int[0]));
        }

        [Fact]
        public void ARepeatWithinTheMergeTimeOfTheLastKeptEventIsDroppedAndOneReadAgainKept()
        {
            WithSource((source, log) =>
            {
                var processor = IoC.Get<IEventProcessor>();
                // Feeds the processor a successful logon for alice at the given second and returns
                // whether it was kept. Trace: 0 is kept. 30 and 60 fall within 60 seconds of it,
                // so the bound is inclusive, and both are dropped. 61 is kept. 100 is 39 seconds
                // after 61 and is dropped, though it is 70 after the dropped 30, so the window
                // runs from the last kept event. The repeated 0 is kept.
                Func<int, bool> process = second => processor.Process(new DcLogonEvent
                {
                    EventSourceId = source.Id, Time = Start.AddSeconds(second), UserSid = Sid + "1103", UserName = "alice", UserDomain = "lanletec.test", IsSuccessful = true
                });
                // The shipped merge time is 60 seconds.
                Assert.Equal(new[] { true, false, false, true, false, true },
                    new[] { 0, 30, 60, 61, 100, 0 }.Select(process).ToArray());
                // Only the kept events are stored: seconds 0, 61 and the repeated 0.
                Assert.Equal(3, Logons(new LogonEventsFilter()).Count(x => x.UserName == "alice"));
            });
        }

        [Fact]
        public void TicketRequestsPairIntoALogonOnlyForTheSameAccountAndAddressWithinTenSeconds()
        {
            WithSource((source, log) =>
            {
                var name = source.Name;
                // Trace: alice's request at 0 and her service tickets at 2 and 3 from one address
                // give a single logon at second 2. carol's pair is 11 seconds apart, dave has no
                // request, and bob's two come from different addresses, so none of these pair. The
                // WS1$ pair at 400 yields no logon either. The record at 500 is ghost's logoff.
                File.WriteAllText(log, Tgt(name, 0, "alice", "1103", "127.0.1.12") + Service(name, 2, "alice", "FS1$", "127.0.1.12")
                    + Service(name, 3, "alice", "FS1$", "127.0.1.12")
                    + Tgt(name, 100, "carol", "1105", "127.0.1.12") + Service(name, 111, "carol", "FS1$", "127.0.1.12")
                    + Service(name, 200, "dave", "FS1$", "127.0.1.12")
                    + Tgt(name, 300, "bob", "1104", "127.0.1.13") + Service(name, 301, "bob", "FS1$", "127.0.1.12")
                    + Tgt(name, 400, "WS1$", "1002", "127.0.1.12") + Service(name, 401, "WS1$", "FS1$", "127.0.1.12")
                    + Event(4779, name, Start.AddSeconds(500), "AccountName=ghost", "AccountDomain=LANLETEC", "LogonID=0x5b2c11", "SessionName=RDP-Tcp#2",
                        "ClientName=WS1", "ClientAddress=127.0.1.12"));
                var row = Database.AddEventSourceCollector(source.Id, new EventCollectorDescription("dclogonscollector"));
                // Built by the factory from the source and row ids, then cast to EventsCollector
                // to reach LastSync.
                var collector = (EventsCollector)CollectorManagersFactory.Create(source.Id, row.Id);
                collector.Start();
                try
                {
                    // Second 500 is the last record's time, so reaching it means the whole file
                    // has been read.
                    WaitForSync(collector, Start.AddSeconds(500));
                }
                finally
                {
                    collector.Stop();
                }

                var logons = Logons(new LogonEventsFilter()).ToArray();
                // Newest first: ghost's logoff at 500 comes before alice's logon at 2.
                Assert.Equal(new[] { "ghost", "alice" }, logons.Select(x => x.UserName));
                // The logon takes the service ticket's time rather than the request's. Its target
                // is fs1 from the service name FS1$, its source is ws1, and its SID is
                // lower-cased.
                Assert.Equal(new object[] { LogonEventType.Logon, Start.AddSeconds(2), "fs1", "ws1", "lanletec.test", (Sid + "1103").ToLower() },
                    new object[] { logons[1].Type, logons[1].Time.ToUniversalTime(), logons[1].TargetComputerName, logons[1].SourceComputerName, logons[1].UserDomain, logons[1].UserSid });
                // An account the directory does not hold has no SID.
                Assert.Equal(new object[] { LogonEventType.Logoff, null }, new object[] { logons[0].Type, logons[0].UserSid });
            });
        }

        [Fact]
        public void ACollectorReadsFromItsSyncTimeAndPublishesItsSessionLimitAfterTheFirstPassLeavingNoEventOfTheLastTimeUnread()
        {
            WithSource((source, log) =>
            {
                // Five failures at minutes 0, 2, 4, 6 and 8; the first pass syncs to minute 8.
                File.WriteAllText(log, string.Concat(Enumerable.Range(0, 5).Select(x => Failure(source.Name, 2 * x))));
                var row = Database.AddEventSourceCollector(source.Id, new EventCollectorDescription("dclogonscollector"));
                // Built directly with LimitedSettings so that the two-event limit applies to this
                // collector alone. EventSourceId, CollectorId and Server tie it to the test's
                // source and row.
                var collector = new DcLogonsCollector(IoC.Get<IEventPublisher>(), new LimitedSettings(), Database, IoC.Get<IPrincipalsManager>(), IoC.Get<IAdManager>(),
                    IoC.Get<ITaskManager>(), IoC.Get<IEventLogReaderManager>(), IoC.Get<ILicenseManager>())
                {
                    EventSourceId = source.Id, CollectorId = row.Id, Server = source.Name
                };
                Func<int> stored = () => Logons(new LogonEventsFilter { UserName = "limit" }).Count();
                try
                {
                    // A collector that never ran reads the whole log at once.
                    collector.Start();
                    WaitForSync(collector, Start.AddMinutes(8));
                    Assert.Equal(5, stored());

                    File.AppendAllText(log, string.Concat(Enumerable.Range(5, 5).Select(x => Failure(source.Name, 2 * x))));
                    collector.Stop();
                    // Each restart is one session limited to two events. Minutes 10 and 12 bring
                    // the count to 7 and the sync to 12, then 14 and 16 bring 9 and 16, which
                    // leaves 18 unread.
                    collector.Start();
                    WaitForSync(collector, Start.AddMinutes(12));
                    Assert.Equal(7, stored());
                    collector.Stop();
                    collector.Start();
                    WaitForSync(collector, Start.AddMinutes(16));
                    Assert.Equal(9, stored());
                    // The sync time is also stored on the collector's row, read back here as UTC.
                    Assert.Equal(Start.AddMinutes(16), Database.GetEventSourceCollector(source.Id, row.Id).LastSync.ToUniversalTime());

                    // The limit leaves no event of the last time read, nor one a millisecond later, unread.
                    File.AppendAllText(log, Failure(source.Name, 20) + Failure(source.Name, 20) + Failure(source.Name, 20)
                        + Failure(source.Name, 20, 1, "127.0.1.13") + Failure(source.Name, 22));
                    collector.Stop();
                    collector.Start();
                    // More than two events are due here, yet the pass ends with its sync exactly
                    // on minute 20 and 13 stored. The next pass still stores the rest through
                    // minute 22, giving 15.
                    WaitForSync(collector, Start.AddMinutes(20));
                    Assert.Equal(13, stored());
                    collector.Stop();
                    collector.Start();
                    WaitForSync(collector, Start.AddMinutes(22));
                    Assert.Equal(15, stored());
                }
                finally
                {
                    collector.Stop();
                }
            });
        }

        [Fact]
        public void ACollectorIsUpdatedByItsIdSoItsNameCanChange()
        {
            WithSource((source, log) =>
            {
                var row = Database.AddEventSourceCollector(source.Id, new EventCollectorDescription("dclogonscollector"));
                // The update is keyed by row id, so the row keeps its id while its name changes.
                Database.UpdateEventSourceCollector(source.Id, row.Id, new EventCollectorDescription("objectaccesscollector"));
                Assert.Equal("objectaccesscollector", Database.GetEventSourceCollector(source.Id, row.Id).Name);
            });
        }

        [Fact]
        public void FileAccessesUnderAnExcludedNameOrWhenAskedOutsideTheConfiguredFoldersAreLeftOut()
        {
            WithSource((source, log) =>
            {
                var configuration = IoC.Get<IConfigurationManager>();
                // Saved, with False when unset, so the finally block can put the setting back.
                var trackOnly = configuration.Get("TrackOnlyConfiguredFileSystemPaths") ?? "False";
                configuration.AddFsObject(-1, source.Name, @"\\fs\Public", @"D:\Shares\Public\", ObjectTypes.Folder, 6);
                var processor = IoC.Get<IObjectAccessProcessor>();
                Func<string, bool> process = name => processor.Process(new ObjectAccessEvent
                {
                    EventSourceId = source.Id, Server = source.Name, Name = name, Time = Start, UserSid = Sid + "1103", UserName = "alice", UserDomain = "lanletec.test"
                });
                try
                {
                    configuration.Add("TrackOnlyConfiguredFileSystemPaths", "True");
                    // With tracking limited to configured folders, a path inside the folder
                    // passes, and so does the folder itself in lower case without its trailing
                    // backslash. Matching therefore ignores case and that separator.
                    Assert.True(process(@"D:\Shares\Public\Reports\q1.xlsx"));
                    Assert.True(process(@"d:\shares\public"));
                    // PublicOld shares the folder's text prefix but is not under it, so the match
                    // goes by path component, not plain string prefix.
                    Assert.False(process(@"D:\Shares\PublicOld\q1.xlsx"));
                    Assert.False(process(@"D:\Temp\notes.txt"));
                    // Desktop.INI is inside the folder but is dropped for its name, whatever its
                    // case.
                    Assert.False(process(@"D:\Shares\Public\Desktop.INI"));

                    configuration.Add("TrackOnlyConfiguredFileSystemPaths", "False");
                    // With every path tracked, an unconfigured path passes, while Thumbs.db and
                    // names starting with ~$ are still dropped.
                    Assert.True(process(@"D:\Temp\notes.txt"));
                    Assert.False(process(@"D:\Temp\Thumbs.db"));
                    Assert.False(process(@"D:\Temp\~$notes.docx"));
                }
                finally
                {
                    configuration.Add("TrackOnlyConfiguredFileSystemPaths", trackOnly);
                    // Single fails if the source holds any folder other than the one added above.
                    configuration.DeleteFsObject(Database.GetFsObjects(source.Name).Single().Id);
                }
            });
        }

        [Fact]
        public void AConfigurationWithoutExcludesExcludesNoName()
        {
            var file = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).FilePath;
            var text = File.ReadAllText(file);
            try
            {
                // Removes every Excludes element from the test host's configuration file; finally
                // writes the original text back.
                File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(text, "<add key=\"Excludes\"[^>]*>", ""));
                // The SettingsManager is constructed after the rewrite, and the object access
                // collector's excludes come out as an empty list, not null.
                Assert.Empty(new SettingsManager().Collectors.Single(x => x.Id == "objectaccesscollector").Excludes);
            }
            finally
            {
                File.WriteAllText(file, text);
            }
        }
    }
}
