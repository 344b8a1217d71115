/*
 * Tests the console's rules without a running service. The licence cases give a ServerManager
 * canned Licenses and EventSources replies through FakeConnector, then run CheckLicenseTask. A
 * failed check shows as an Exception thrown from Execute. The other cases call the formatting
 * helpers directly and compare their text.
 */
using System;
using System.Collections.Generic;
using Lanletec.Core.Client.AdministrativeConsole.Converters;
using Lanletec.Core.Client.AdministrativeConsole.Tasks;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.License;
using Xunit;

namespace Lanletec.Core.Client.Tests
{
    /// <summary>
    /// The rules behind the licence check at start and behind the licence and sources columns.
    /// </summary>
    public class RuleTests
    {
        private readonly FakeConnector _connector = new FakeConnector();

        /// <summary>
        /// Builds one computer source with the given collector names, makes it and the single
        /// licence the only replies, and runs the start check. Each call overwrites both replies,
        /// so several calls in one test do not add up.
        /// </summary>
        private void Check(LicenseInfo license, params string[] collectors)
        {
            var source = new EventSource(1, "ws1", EventSourceType.Computer);
            foreach (var collector in collectors)
            {
                source.Collectors.Add(new EventCollector(1, collector));
            }
            _connector.Replies["Licenses"] = new List<LicenseInfo> { license };
            _connector.Replies["EventSources"] = new List<EventSource> { source };
            new CheckLicenseTask(new ServerManager(_connector, new FakeSettings())).Execute();
        }

        [Fact]
        public void StartCheckStopsOnTheExceededLicenseOfAProductInUse()
        {
            // The same licence passes or fails depending on which collectors the source has.
            var fsa = new LicenseInfo { ProductName = "CysaNor File System Auditor", QuantityFss = 1, AvailableFss = 2 };

            // With objectaccesscollector the check throws because the licence's quantity is
            // exceeded; with only dclogonscollector the same licence passes, since nothing throws.
            var error = Assert.Throws<Exception>(() => Check(fsa, "objectaccesscollector"));
            Assert.Contains("exceeded the number of monitored computers", error.Message);
            Check(fsa, "dclogonscollector");
        }

        [Fact]
        public void StartCheckStopsOnAnExpiredGroupReporterLicenseOnlyWhenItIsBought()
        {
            // An expired Trial licence passes, while the same licence of Type Standard throws "has
            // expired": only the licence type decides here.
            Check(new LicenseInfo { ProductName = "CysaNor Group Reporter", State = LicenseState.Expired, Type = LicenseType.Trial });

            var error = Assert.Throws<Exception>(() => Check(new LicenseInfo { ProductName = "CysaNor Group Reporter", State = LicenseState.Expired, Type = LicenseType.Standard }));
            Assert.Contains("has expired", error.Message);
        }

        [Fact]
        public void QuantityShowsUsedOfBoughtAndADashForUnlimited()
        {
            // Used and bought counts are joined with a backslash; a bought count of 0 gives a dash
            // whatever the used count is.
            Assert.Equal("3 \\ 10", AdministrativeConsole.Converters.Utils.FormatAvailableQuantity(3, 10));
            Assert.Equal("-", AdministrativeConsole.Converters.Utils.FormatAvailableQuantity(5, 0));
        }

        [Fact]
        public void LastSyncShowsTheCollectorErrorFirstThenItsTimeAndDisabledWithoutIt()
        {
            var source = new EventSource(1, "ws1", EventSourceType.Computer);
            // GetLastSync checks in order: no collector of that name gives "disabled"; a collector
            // without a sync time gives "..."; a time shows in the current culture; an error
            // message replaces the time.
            Assert.Equal("disabled", CollectorUtils.GetLastSync(source, "dclogonscollector"));

            var collector = new EventCollector(1, "dclogonscollector");
            source.Collectors.Add(collector);
            Assert.Equal("...", CollectorUtils.GetLastSync(source, "dclogonscollector"));

            collector.LastSync = new DateTime(2020, 1, 2, 3, 4, 5);
            Assert.Equal(collector.LastSync.ToString(System.Globalization.CultureInfo.CurrentCulture), CollectorUtils.GetLastSync(source, "dclogonscollector"));

            collector.ErrorMessage = "access denied";
            Assert.Equal("access denied", CollectorUtils.GetLastSync(source, "dclogonscollector"));
        }

        [Fact]
        public void EventDetailsShowEachEntryOfTheDescriptorWithItsKindAndRights()
        {
            // The parser gives one line per part of the descriptor. Here that is four lines; the
            // third is the DACL entry and the fourth is the SACL entry, each starting with its
            // kind and ending with its rights.
            var lines = Common.SddlParser.Parse("O:BAG:SYD:(A;OICIID;0x1200a9;;;BU)S:(AU;SA;WD;;;WD)").Split('\n');

            Assert.Equal(4, lines.Length);
            Assert.StartsWith("AccessAllowed ", lines[2]);
            Assert.EndsWith(": READ,READ ATTRIBUTES,EXECUTE,READ PERMISSIONS,SYNCHRONIZE (inherited)", lines[2].TrimEnd());
            Assert.StartsWith("SystemAudit ", lines[3]);
            Assert.EndsWith(": MODIFY PERMISSIONS", lines[3].TrimEnd());
            // A null descriptor gives an empty string rather than throwing.
            Assert.Equal(string.Empty, Common.SddlParser.Parse(null));
        }
    }
}
