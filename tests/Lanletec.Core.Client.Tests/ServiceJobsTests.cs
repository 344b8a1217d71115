/*
 * Runs each console job end to end against the service that ServiceFixture starts, through the
 * kernel and task manager that the console itself uses. All tests share one service and one
 * database, so each test works on its own data or puts back what it changed. Examples are the
 * trial mark, reset in a finally block, and the configuration values, which each loop ends on a
 * fixed value. Tasks report their failure through Error or Exception, and the tests assert on
 * those instead of catching exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Lanletec.Core.Client.AdministrativeConsole.Tasks;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Interchange.Reports;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Network;
using Lanletec.Core.Internal.Storages;
using Lanletec.Core.Internal.Tasks;
using Xunit;

namespace Lanletec.Core.Client.Tests
{
    /// <summary>
    /// The console's jobs, each run by its tasks through the console's kernel and task manager
    /// against the service.
    /// </summary>
    [Collection("Service")]
    public class ServiceJobsTests
    {
        private readonly ServiceFixture _service;
        private readonly IServerManager _server;

        /// <summary>
        /// xUnit injects the single ServiceFixture of the "Service" collection, so every test here
        /// sees the same service and the sources dc1 and fs1 that it added.
        /// </summary>
        public ServiceJobsTests(ServiceFixture service)
        {
            _service = service;
            _server = service.Server;
        }

        /// <summary>
        /// Blocks until the task manager reports this very task as finished, for up to the
        /// fixture's 120-second wait.
        /// </summary>
        private T Run<T>(T task) where T : TaskBase => _service.Run(task);

        /// <summary>
        /// Gives the task's Error, which is null when the server took the source.
        /// </summary>
        private string AddUpdate(string name, params string[] collectors) =>
            Run(new AddUpdateEventSourceTask(_server, name, collectors, EventSourceType.Computer)).Error;

        [Fact]
        public void StartCheckPassesOnTheTrialAndEndsWithTheLicenceMessageOnceItHasExpired()
        {
            // Activating the main view starts a SyncSourcesTask. Finished waits for the first one
            // that ends after Activate, and the view is then deactivated so it stops its work.
            var main = IoC.Get<MainViewModel>();
            var sync = _service.Finished<SyncSourcesTask>(main.Activate);
            main.Deactivate(true);
            Assert.Null(sync.Error);
            // The fixture added "fs1", but the storage holds the name the server answered,
            // fs1.lanletec.test.
            Assert.Contains(IoC.Get<ISourcesStorage>().Get(EventSourceType.Computer), x => x.Name == "fs1.lanletec.test");
            Assert.True(_service.Finished<CheckLicenseTask>(_service.Tasks.RunTask<CheckLicenseTask>).IsSuccessful);

            // Backdating the trial by 31 days makes the same check fail with the expiry message.
            _service.RestartWithTrialBegun(31);
            try
            {
                var check = _service.Finished<CheckLicenseTask>(_service.Tasks.RunTask<CheckLicenseTask>);
                Assert.StartsWith("The product license has expired and must be renewed.", check.Exception.Message);
            }
            finally
            {
                // Restores a trial begun today even when the assertion above fails, so later tests
                // in the shared service still pass the licence check.
                _service.RestartWithTrialBegun(0);
            }
        }

        [Fact]
        public void SourcesAreAddedChangedRefusedAndRemovedAndTheStorageHoldsWhatTheServerAnswers()
        {
            var storage = IoC.Get<ISourcesStorage>();
            // Refreshes the storage from the server, then finds the source by name. It gives null
            // once the source is gone, and throws if two share the name.
            Func<string, EventSource> reload = name =>
            {
                Run(IoC.Get<GetSourcesTask>());
                return storage.Get(EventSourceType.Computer).SingleOrDefault(x => x.Name == name);
            };

            // Changed as the edit dialog sends it: under the name the server answered.
            Assert.Null(AddUpdate("fs1.lanletec.test", "objectaccesscollector", "dclogonscollector"));
            Assert.Equal(2, reload("fs1.lanletec.test").Collectors.Count);
            // Sending one collector after two leaves only that one, so an update removes the
            // collectors it does not list.
            Assert.Null(AddUpdate("fs1.lanletec.test", "objectaccesscollector"));
            Assert.Equal("objectaccesscollector", reload("fs1.lanletec.test").Collectors.Single().Name);

            Assert.Null(AddUpdate("ws1", "dclogonscollector"));
            // A source added as "ws1" comes back under the full name the server resolved.
            var ws1 = reload("ws1.lanletec.test");
            Assert.Equal("dclogonscollector", ws1.Collectors.Single().Name);
            // A name the server can't resolve comes back as the task's Error text, not as an
            // exception.
            Assert.Equal("Can't resolve computer 'nosuch'", AddUpdate("nosuch", "dclogonscollector"));

            // Removal goes by the Id that the reloaded source carries.
            Run(new RemoveSourcesTask(_server, ws1.Id));
            Assert.Null(reload("ws1.lanletec.test"));
        }

        [Fact]
        public void FileSystemObjectsAreAddedCountedPagedAndRemovedAndTrackingIsSet()
        {
            // Sets True, then False, and reads each back, so the setting is left at False
            // afterwards.
            foreach (var value in new[] { "True", "False" })
            {
                Run(new SetConfigurationTask(_server, "TrackOnlyConfiguredFileSystemPaths", value));
                Assert.Equal(value, Run(new GetConfigurationTask(_server, "TrackOnlyConfiguredFileSystemPaths")).Value);
            }
            // What the wizard sends once its audit-rule step has passed (id -1: a new object).
            foreach (var share in new[] { "HR", "Public", "Sales" })
            {
                var add = new AddFsObjectsConfigurationTask(-1, "fs1.lanletec.test", @"\\fs1\" + share, @"D:\Shares\" + share, ObjectTypes.Folder, (int)FileSystemRights.ReadAndExecute, _server);
                Assert.Null(Run(add).Error);
            }
            Func<FsObjectConfigurationFilter, long> count = filter => Run(new GetFsObjectsConfigurationCountTask(_server, filter)).Count;
            // All three shares match the server fs1, and the local path picks out exactly one.
            Assert.Equal(3, count(new FsObjectConfigurationFilter { Server = "fs1" }));
            Assert.Equal(1, count(new FsObjectConfigurationFilter { LocalPath = @"D:\Shares\HR" }));

            // Skipping 2 of the 3 folders with Take 2 leaves one object. Single asserts that, and
            // it is Sales, the third both in the order added and by path.
            var page = new FsObjectConfigurationFilter { Type = ObjectTypes.Folder, Skip = 2, Take = 2 };
            var sales = Run(new GetFsObjectsConfigurationTask(_server, page)).Objects.Single();
            Assert.Equal(@"\\fs1\Sales", sales.Path);

            // Its audit-rule step needs Windows (here it fails and is logged); the entry goes anyway.
            Run(new RemoveFsObjectsConfigurationTask(_server, sales));
            // The empty filter counts every object; 2 remain after Sales is removed.
            Assert.Equal(2, count(new FsObjectConfigurationFilter()));
        }

        [Fact]
        public void LogonAndAccessReportsCountPageFilterAndExport()
        {
            // Take 1000 fetches the collected logons as a single page to compare the filtered and
            // paged results with.
            var logons = Run(new GetDcLogonEventsTask(_server, new LogonEventsFilter { Take = 1000 })).Reports.ToList();
            var alice = new LogonEventsFilter { UserName = "Alice", Take = 2 };
            // The filter "Alice" matches reports whose UserName is "alice", so this name filter
            // ignores case.
            Assert.Equal(logons.Count(x => x.UserName == "alice"), Run(new GetDcLogonEventsCountTask(_server, alice)).Count);
            var first = Run(new GetDcLogonEventsTask(_server, alice)).Reports.ToList();
            // The second page starts where the first ended. Together the two pages must match the
            // unpaged list, in the same order.
            alice.Skip = first.Count;
            var next = Run(new GetDcLogonEventsTask(_server, alice)).Reports;
            Assert.Equal(logons.Where(x => x.UserName == "alice").Select(x => x.Time), first.Concat(next).Select(x => x.Time));

            var accesses = Run(new GetObjectAccessEventsTask(_server, new AccessEventsFilter { Take = 1000 })).Reports.ToList();
            var dave = new AccessEventsFilter { UserName = "dave", Take = 2 };
            Assert.Equal(accesses.Count(x => x.UserName == "dave"), Run(new GetObjectAccessEventsCountTask(_server, dave)).Count);
            var page = Run(new GetObjectAccessEventsTask(_server, dave)).Reports.ToList();
            dave.Skip = page.Count;
            var nextPage = Run(new GetObjectAccessEventsTask(_server, dave)).Reports;
            Assert.Equal(accesses.Where(x => x.UserName == "dave").Select(x => x.Name), page.Concat(nextPage).Select(x => x.Name));

            var logonsCsv = Path.Combine(_service.Folder, "logons.csv");
            Run(new ExportDcLogonEventsTask(_server, new LogonEventsFilter { Take = 2 }, IoC.Get<IExportManager>(), logonsCsv));
            // The file has one line per logon plus a header even though the filter's Take is 2, so
            // the export is not cut to one page.
            Assert.Equal(logons.Count + 1, File.ReadAllLines(logonsCsv).Length);
            var accessesCsv = Path.Combine(_service.Folder, "accesses.csv");
            Run(new ExportObjectAccessEventsTask(_server, new AccessEventsFilter { Take = 2 }, IoC.Get<IExportManager>(), accessesCsv));
            var lines = File.ReadAllLines(accessesCsv);
            Assert.StartsWith("Name,Source,Server,", lines[0]);
            Assert.Equal(accesses.Count + 1, lines.Length);
        }

        [Fact]
        public void GroupsAndUsersReportsRebuildAndArriveAsTheReportsAndObjectsTheScreensCastThemTo()
        {
            Run(new RebuildGroupsAndUsersReportsTask(_server));
            IEnumerable<AdObjectsReport> reports = null;
            // Rebuilding runs in the background. The lambda keeps the last list fetched, and the
            // wait repeats every 200 ms until every report is Ready.
            ServiceFixture.WaitFor(() => (reports = Run(new GetGroupsAndUsersReportsTask(_server)).Reports).All(x => x.State == State.Ready), "the reports");
            Assert.IsType<AdObjectsCategorizedReport>(reports.Single(x => x.Id == "SimilarDirectMembershipGroups"));

            // The old generation time is kept so the wait below can tell the rebuilt report from
            // the one already there.
            var built = reports.Single(x => x.Id == "DisabledUsers").GenerateTime;
            Run(new RebuildGroupsAndUsersReportTask("DisabledUsers", _server));
            AdObjectsReport disabled = null;
            ServiceFixture.WaitFor(() => (disabled = Run(new GetGroupsReportTask("DisabledUsers", _server)).Report).State == State.Ready && disabled.GenerateTime != built, "the rebuilt report");
            // The screens cast the items to User for this report and to Group for EmptyGroups; the
            // casts succeed only if the server sends those types.
            Assert.Contains(((AdObjectsFlatReport)disabled).Items.Cast<User>(), x => x.Name == "bob");
            Assert.All(((AdObjectsFlatReport)Run(new GetGroupsReportTask("EmptyGroups", _server)).Report).Items, x => Assert.IsType<Group>(x));

            var csv = Path.Combine(_service.Folder, "groups.csv");
            Run(new ExportGroupsAndUsersTask(new[] { disabled }, IoC.Get<IExportManager>(), csv));
            var lines = File.ReadAllLines(csv);
            Assert.Equal("Domain,Name,DistinguishedName,LastLogonTimeStamp", lines[0]);
            // bob's line does not end with a comma, so his LastLogonTimeStamp column has a value.
            Assert.Contains(lines, x => x.StartsWith("lanletec.test,bob,") && !x.EndsWith(","));
            // A value with a line break stays within its record.
            var notes = new AdObjectsFlatReport { Name = "Notes", Items = new List<AdObjectBase> { new User { Domain = "lanletec.test", Name = "two\nlines", DistinguishedName = "CN=notes" } } };
            Run(new ExportGroupsAndUsersTask(new[] { notes }, IoC.Get<IExportManager>(), csv));
            // The second export overwrites the same file. The value with a line break is quoted
            // and keeps its break. Replace turns the platform's line endings into "\n", so the
            // comparison holds on any system.
            Assert.Equal("Domain,Name,DistinguishedName\nlanletec.test,\"two\nlines\",CN=notes\n", File.ReadAllText(csv).Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void LicencesListTheTrialRefuseOneThatDoesNotVerifyAndRemove()
        {
            // A fresh service has exactly one licence, the File System Auditor trial.
            var trial = Run(new GetLicensesTask(_server)).Licenses.Single();
            Assert.Equal("CysaNor File System Auditor", trial.ProductName);
            Assert.Equal(LicenseType.Trial, trial.Type);

            var unsigned = "<License><Id>" + Guid.NewGuid() + "</Id><Type>Standard</Type><Expiration>2099-01-01T00:00:00</Expiration>"
                           + "<Number>1</Number><Product Name=\"CysaNor File System Auditor\" Version=\"1.0\" />"
                           + "<Quantity><Feature Name=\"FileServers\">50</Feature></Quantity><Signature>AAAA</Signature></License>";
            // A licence whose signature does not verify is refused, and the task's Exception
            // carries the server's message about the signature.
            Assert.Contains("signature", Run(new AddLicenseTask(unsigned, _server)).Exception.Message);

            Assert.True(Run(new RemoveLicenseTask(trial.ProductName, _server)).IsSuccessful);
            // Removing the trial succeeds, yet the list afterwards still shows a Trial licence for
            // the product.
            Assert.Equal(LicenseType.Trial, Run(new GetLicensesTask(_server)).Licenses.Single().Type);
        }

        [Fact]
        public void DiagnosticLoggingIsTurnedOffAndOn()
        {
            // Turns logging off, then on, so it ends on. Each time the server rewrites the
            // minlevel in the NLog configuration in the service's folder.
            foreach (var on in new[] { false, true })
            {
                Run(new SetConfigurationTask(_server, "UseDiagnosticLoggingKey", on.ToString()));
                Assert.Equal(on, Convert.ToBoolean(Run(new GetConfigurationTask(_server, "UseDiagnosticLoggingKey")).Value));
                Assert.Contains(on ? "minlevel=\"Trace\"" : "minlevel=\"Error\"", File.ReadAllText(Path.Combine(_service.Folder, "Server.NLog.config")));
            }
        }

        [Fact]
        public void TheConnectorThrowsTheServersMessageReadsANoContentAnswerAsNothingAndThrowsWhenNothingAnswers()
        {
            var connector = IoC.Get<INetworkConnector>();
            // The connector is used directly here, against the admin API base address that the
            // ServerManager holds.
            var admin = ((ServerManager)_server).AdminApi;

            var refused = Assert.Throws<Exception>(() => connector.Post(admin, "Licenses", new Dictionary<string, string> { { "license", "garbage" } }));
            // A refusal reaches the caller as an Exception carrying the server's own message.
            Assert.StartsWith("Invalid license", refused.Message);
            var unknown = Assert.Throws<Exception>(() => connector.Get<List<LicenseInfo>>(admin, "Nothing"));
            // An unknown resource gives an error whose message names it in quotes.
            Assert.Contains("'Nothing'", unknown.Message);

            // A DELETE answered with no content reads as null instead of failing to deserialize.
            Assert.Null(connector.Delete<List<LicenseInfo>>(admin, "Licenses", new Dictionary<string, string> { { "product", "None" } }));

            // Port 1 has nothing listening, so the call fails without any server answer; the test
            // checks only that the message is not empty.
            var closed = Assert.Throws<Exception>(() => connector.Get<List<LicenseInfo>>(new Uri("https://localhost:1/api/v1/admin/"), "Licenses"));
            Assert.NotEmpty(closed.Message);
        }
    }
}
