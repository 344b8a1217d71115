/*
 * Checks database migration to the latest version, rollback of a failing migration, how licence
 * expiry and signature are judged, and the trial window read from a registry value. The trial test
 * restores that value and restarts the licence manager in finally, so later tests see the original
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Server.Database.Migration;
using Microsoft.Win32;
using Xunit;
using License = Lanletec.Core.LicenseLibrary.License;

namespace Lanletec.Core.Server.Tests
{
    [Collection("Server")]
    public class RulesTests
    {
        private const string FileSystemAuditor = "CysaNor File System Auditor";

        /// <summary>
        /// Licence XML with a fresh id, the given expiration and a quantity of 5 for FileServers.
        /// Its signature does not verify, as the second test asserts.
        /// </summary>
        private static string BogusLicense(DateTime expiration) =>
            "<License><Id>" + Guid.NewGuid() + "</Id><Type>Standard</Type><Expiration>" + expiration.ToString("s") + "</Expiration>"
            + "<Number>7</Number><Product Name=\"" + FileSystemAuditor + "\" Version=\"1.0\" />"
            + "<Quantity><Feature Name=\"FileServers\">5</Feature></Quantity><Signature>MEUCIQ==</Signature></License>";

        private static string DbVersion()
        {
            using (var context = new Context())
            {
                return context.Configurations.Single(x => x.Name == "DbVersion").Value;
            }
        }

        [Fact]
        public void MigrationTakesTheShippedDatabaseToTheLastVersionAndRollsBackAFailingStep()
        {
            // The server's start has already migrated the copied database.
            Assert.Equal("1.3.0.0", DbVersion());
            // Nothing starts at 1.3.0.0, so a second start applies nothing.
            IoC.Get<IMigrationManager>().Initialize();
            Assert.Equal("1.3.0.0", DbVersion());

            var manager = new Manager();
            // Keyed by the version it starts from. The first step sets the version and the second
            // fails on a missing table, so the unchanged version afterwards shows both steps were
            // rolled back together.
            manager.Migrations.Add(new Version(1, 3, 0, 0), new Migration
            {
                Version = new Version(1, 4, 0, 0),
                Steps = new List<string>
                {
                    "UPDATE Configuration SET Value=\"1.4.0.0\" WHERE Name=\"DbVersion\"",
                    "ALTER TABLE NoSuchTable ADD Broken INTEGER",
                },
            });
            Assert.ThrowsAny<Exception>(() => manager.Initialize());
            Assert.Equal("1.3.0.0", DbVersion());
        }

        [Fact]
        public void ExpiredLicenceReportsExpiredBeforeItsSignatureAndABadSignatureInvalid()
        {
            // A licence that has expired and whose signature does not verify still reports
            // Expired, so expiry is judged first.
            var expired = Utils.ToLicenseInfo(License.Load(BogusLicense(DateTime.Now.AddDays(-1))));
            Assert.Equal(LicenseState.Expired, expired.State);

            var unsigned = Utils.ToLicenseInfo(License.Load(BogusLicense(DateTime.Now.AddYears(1))));
            Assert.Equal(LicenseState.Invalid, unsigned.State);
            Assert.Contains("signature", unsigned.Error);
            // The quantity is still read from a licence judged invalid.
            Assert.Equal(5, unsigned.QuantityFss);
        }

        [Fact]
        public void TrialIsValidForThirtyDaysFromItsFirstStartAndExpiredAfter()
        {
            var licenses = IoC.Get<ILicenseManager>();
            var key = Registry.ClassesRoot.OpenSubKey("CLSID\\{C959C46B-0605-4537-9556-BFEBD2E93BEE}", true);
            var firstStart = (long)key.GetValue("#id");
            try
            {
                // The trial start is stored as ticks: 29 days back is inside the thirty-day window
                // and 31 is outside. Start re-reads the value each time.
                key.SetValue("#id", DateTime.Now.AddDays(-29).Ticks, RegistryValueKind.QWord);
                ((LicenseManager)licenses).Start();
                Assert.Equal(LicenseState.Normal, licenses.Get(FileSystemAuditor).State);

                key.SetValue("#id", DateTime.Now.AddDays(-31).Ticks, RegistryValueKind.QWord);
                ((LicenseManager)licenses).Start();
                Assert.Equal(LicenseState.Expired, licenses.Get(FileSystemAuditor).State);
            }
            finally
            {
                key.SetValue("#id", firstStart, RegistryValueKind.QWord);
                ((LicenseManager)licenses).Start();
            }
        }
    }
}
