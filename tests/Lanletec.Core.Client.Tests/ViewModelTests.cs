/*
 * Drives the console's view models against a fake connector and a task manager that only records
 * tasks. Because nothing runs on its own, each test decides when recorded tasks run and in what
 * order their finished messages reach the model. RunTasks plays the task manager's part. The tests
 * cover paging of logon, object access and file system lists, and the dropping of pages overtaken
 * by newer requests. They also cover filter visibility, the groups report filter, path
 * normalisation and the audit mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanletec.Core.Client.AdministrativeConsole.Tasks;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels.AddFsTrackObject;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Interchange.Reports;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Messages;
using Xunit;

namespace Lanletec.Core.Client.Tests
{
    public class ViewModelTests
    {
        private readonly FakeConnector _connector = new FakeConnector();
        private readonly RecordingTaskManager _tasks = new RecordingTaskManager();
        private readonly ServerManager _server;

        public ViewModelTests()
        {
            // The server manager gets a page size of 2. The view models get their own settings,
            // also set to 2 where paging is checked, so two rows make a full page.
            _server = new ServerManager(_connector, new FakeSettings { EventsPageSize = 2 });
        }

        /// <summary>
        /// Runs the recorded tasks as the task manager would and hands their results to the model.
        /// </summary>
        private void RunTasks(IHandler<TaskMessage> model)
        {
            // Loops over a copy because each task is removed from the recorded list inside the
            // loop. Tasks recorded while a result is handled are not in the copy, so they wait for
            // a later call.
            foreach (var task in _tasks.Tasks.ToList())
            {
                _tasks.Tasks.Remove(task);
                // Execute does the task's work right here. The finished message then reaches the
                // model on the same thread, as the task manager would report it.
                task.Execute();
                model.Handle(new TaskFinishedMessage { Task = task });
            }
        }

        private static List<DcLogonEvent> Logons(int count)
        {
            return Enumerable.Range(0, count).Select(x => new DcLogonEvent { UserName = "u" + x }).ToList();
        }

        [Fact]
        public void LogonsLoadTheNextPageAfterTheLoadedRowsOnlyWhileThePagesAreFull()
        {
            var model = new LogonReportsViewModel(_tasks, _server, new FakeSettings { EventsPageSize = 2 }, null, null);
            // The first load gets 2 rows, which fills the page size of 2, so a next page may be
            // asked for.
            _connector.Replies["DomainLogons/all"] = Logons(2);
            model.Reload();
            RunTasks(model);
            Assert.Equal(2, model.Reports.Count);

            _connector.Replies["DomainLogons/all"] = Logons(1);
            model.LoadNextPage();
            RunTasks(model);
            // Trace: 2 rows are loaded, so the request skips 2 and takes the page size of 2. The
            // model's own filter keeps Skip at 0, so the offset exists only in the request sent.
            // The 1-row reply brings the list to 3.
            var page = (LogonEventsFilter)_connector.Last.Body;
            Assert.Equal(2, page.Skip);
            Assert.Equal(2, page.Take);
            Assert.Equal(0, model.Filter.Skip);
            Assert.Equal(3, model.Reports.Count);

            // The last page held 1 row, fewer than the page size of 2, so no further page is asked
            // for and no task is recorded.
            model.LoadNextPage();
            Assert.Empty(_tasks.Tasks);
        }

        [Fact]
        public void APageOvertakenByANewerRequestAddsNoRows()
        {
            var logons = new LogonReportsViewModel(_tasks, _server, new FakeSettings { EventsPageSize = 2 }, null, null);
            _connector.Replies["DomainLogons/all"] = Logons(2);
            logons.Reload();
            RunTasks(logons);
            logons.LoadNextPage();
            // The first page task runs, but its result is held back until a second LoadNextPage
            // has been recorded. When it arrives it is stale and adds nothing. Only the second
            // page's 2 rows join the 2 loaded, giving 4 rather than 6.
            var first = _tasks.Tasks.Single();
            first.Execute();
            logons.LoadNextPage();
            logons.Handle(new TaskFinishedMessage { Task = first });
            RunTasks(logons);
            Assert.Equal(4, logons.Reports.Count);

            var accesses = new ObjectAccessReportsViewModel(_tasks, _server, new FakeSettings { EventsPageSize = 2 }, null, null);
            _connector.Replies["ObjectAccesses/all"] = new List<ObjectAccessEvent> { new ObjectAccessEvent(), new ObjectAccessEvent() };
            accesses.Reload();
            RunTasks(accesses);
            accesses.LoadNextPage();
            var page = _tasks.Tasks.Single();
            page.Execute();
            // Here a Reload overtakes the page. The page's result, built from the 2-row reply,
            // arrives after the reload was asked for and is dropped. The reload then returns 1
            // row, so a single report remains.
            _connector.Replies["ObjectAccesses/all"] = new List<ObjectAccessEvent> { new ObjectAccessEvent() };
            accesses.Reload();
            accesses.Handle(new TaskFinishedMessage { Task = page });
            RunTasks(accesses);
            Assert.Single(accesses.Reports);
        }

        [Fact]
        public void HidingTheLogonFilterDropsTheColumnFiltersButKeepsTheAdvancedOnes()
        {
            var model = new LogonReportsViewModel(_tasks, _server, new FakeSettings(), null, null);
            // The filter is shown first so that a column filter can be set. Hiding it again is the
            // step under test.
            model.ShowHideFilter();
            model.Filter.UserName = "jdoe";
            model.ShowNonBusinessHours = true;
            model.ApplyAdvanced();
            Assert.Equal("+1 advanced filter", model.AdvancedFiltersText);

            model.ShowHideFilter();

            Assert.False(model.IsFilterVisible);
            Assert.Null(model.Filter.UserName);
            Assert.True(model.Filter.NonBusinessHours);
            // A GetDcLogonEventsTask has been recorded along the way, so the logons are loaded
            // again.
            Assert.Contains(_tasks.Tasks, x => x is GetDcLogonEventsTask);
        }

        [Fact]
        public void FileSystemObjectsPageFromTheLoadedCount()
        {
            var model = new FileSystemConfigurationViewModel(_tasks, _server, new FakeSettings { EventsPageSize = 2 }, null);
            _connector.Replies["FsConfiguration"] = new List<FsObject> { new FsObject(), new FsObject() };
            model.Reload();
            RunTasks(model);

            model.LoadNextPage();
            RunTasks(model);

            // Objects page from the count already loaded: 2 are loaded, so skip and take are both
            // 2. The same 2-object reply brings the list to 4. Parameters hold the values as
            // strings.
            var page = _connector.Requests.Last(x => x.Resource == "FsConfiguration").Parameters;
            Assert.Equal("2", page["skip"]);
            Assert.Equal("2", page["take"]);
            Assert.Equal(4, model.Objects.Count);
        }

        [Fact]
        public void GroupsReportFilterNarrowsACopyAndLeavesTheLoadedReportWhole()
        {
            var report = new AdObjectsFlatReport
            {
                Id = "r1",
                Items = new List<AdObjectBase>
                {
                    new Group { Domain = "corp.example", Name = "Admins", DistinguishedName = "CN=Admins" },
                    new Group { Domain = "corp.example", Name = "Users", DistinguishedName = "CN=Users" }
                }
            };
            _connector.Replies["GroupsAndUsers"] = report;
            var model = new GroupsFlatReportViewModel(_tasks, _server, null, null) { Id = "r1" };
            model.Reload();
            RunTasks(model);
            // Until a filter is set, the report shown is the very object the connector returned.
            Assert.Same(report, model.Report);

            model.Filter.Name = "adm";
            model.OnFilterUpdated();

            // The filtered report can appear later, so waitFor polls up to 10 seconds for the
            // shown names. The names come back lower case. The loaded report still holds both
            // groups because the filter narrows a copy.
            Func<IEnumerable<string>> shown = () => ((AdObjectsFlatReport)model.Report).Items.Select(x => x.Name);
            Action<string[]> waitFor = names =>
            {
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (!shown().SequenceEqual(names) && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(10);
                }
                Assert.Equal(names, shown());
            };
            waitFor(new[] { "admins" });
            Assert.Equal(2, report.Items.Count);

            // A report that comes later is shown through the filter that is set.
            model.Handle(new TaskFinishedMessage { Task = new GetGroupsAndUsersReportsTask(_server) { Reports = new List<AdObjectsReport> { new AdObjectsFlatReport
            {
                Id = "r1",
                Items = new List<AdObjectBase> { new Group { Domain = "corp.example", Name = "Admins2", DistinguishedName = "CN=Admins2" }, new User { Domain = "corp.example", Name = "Adm", DistinguishedName = "CN=Adm", BadPwdCount = 3 } }
            } } } });
            // 'adm' matches both the group Admins2 and the user Adm.
            waitFor(new[] { "admins2", "adm" });

            // A user criterion leaves the groups out.
            model.Filter.BadPasswordCount = 3;
            model.OnFilterUpdated();
            waitFor(new[] { "adm" });

            // Hiding the filter shows the whole report again.
            model.ShowHideFilter();
            model.ShowHideFilter();
            // No polling here: the whole later report is back as soon as ShowHideFilter returns,
            // its names still lower case.
            Assert.Equal(new[] { "admins2", "adm" }, shown());
        }

        [Fact]
        public void ALocalPathBecomesTheAdministrativeShareOfThisComputerAndItsHostIsLookedUp()
        {
            var model = new ConfigureFsTrackObjectViewModel(_tasks, null, null, _server) { ObjectType = ObjectTypes.Folder };

            model.Path = @"C:\data";

            // A drive path becomes the drive's administrative share on this machine, so C:\data
            // becomes \\MACHINE\C$\data. A task to resolve the computer name is also recorded.
            Assert.Equal(@"\\" + Environment.MachineName + @"\C$\data", model.Path);
            Assert.Contains(_tasks.Tasks, x => x is ResolveComputerNameTask);
        }

        [Fact]
        public void APathOnAFullyNamedHostIsCutToTheShortName()
        {
            var model = new ConfigureFsTrackObjectViewModel(_tasks, null, null, _server);

            model.Path = @"\\fs1.corp.example\share\docs";

            // Here fs1.corp.example is cut to fs1, while the share and folder stay as they were.
            Assert.Equal(@"\\fs1\share\docs", model.Path);
        }

        [Fact]
        public void TheAuditedRightsAreReadBackByTheRightsTheEditDialogTests()
        {
            var model = new ConfigureFsTrackObjectViewModel(_tasks, null, null, _server)
            {
                ReadAccess = true,
                ModifyAccess = true,
                PermissionsAccess = false,
                TakeOwnerAccess = false
            };

            // The mask is cast to int so that each ObjectRights flag can be tested bit by bit.
            var saved = (int)model.GetMask();

            // Modify counts as four write flags together, and each one must be set. The permission
            // and ownership bits must be clear.
            const int modify = ObjectRights.WriteData | ObjectRights.AppendData | ObjectRights.WriteAttributes | ObjectRights.WriteExtendedAttributes;
            Assert.Equal(ObjectRights.ReadData, saved & ObjectRights.ReadData);
            Assert.Equal(modify, saved & modify);
            Assert.Equal(0, saved & (ObjectRights.WritePermissions | ObjectRights.TakeOwnership));
        }
    }
}
