/*
 * Reads the application's settings from the executable's configuration file and exposes collector
 * settings, the common merge time, and the administration API port and account. The constructor
 * builds the collector list and merge-time settings once, then encrypts the administration account
 * section on disk and logs the result. Port, name and password are not cached and are read from
 * the file again on each property access. Each lookup reopens the configuration and reads one
 * named value from a section treated as a name-value collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Security;
using NLog;
using Lanletec.Core.Common;

namespace Lanletec.Core.Server
{
    public class SettingsManager : ISettingsManager
    {
        private const string EventCollectorsName = "appConfiguration/collectors/eventCollectors";
        private const string CommonCollectorsName = "appConfiguration/collectors/eventCollectors/common";
        private const string DcLogonsCollectorName = "appConfiguration/collectors/eventCollectors/dcLogonsCollector";
        private const string FsAccessCollectorName = "appConfiguration/collectors/eventCollectors/fsAccessCollector";
        private const string AccountSectionName = "appConfiguration/administrationAccount";
        private const string AdministrationApiSectionName = "appConfiguration/administrationApi";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public SettingsManager()
        {
            // A missing key yields null, which Convert.ToInt32 turns into 0, so an absent Interval
            // becomes TimeSpan.Zero. Non-numeric text throws FormatException out of the
            // constructor.
            Init();
        }

        public IList<ICollectorSettings> Collectors { get; private set; }

        public ICommonCollectorsSettings CommonCollectorsSettings { get; private set; }

        public int AdminApiPort
        {
            // Reopens the configuration on every read, and a missing Port gives 0.
            get { return Convert.ToInt32(GetNameValueCollectionValue(AdministrationApiSectionName, "Port")); }
        }

        public string AdminName
        {
            get { return GetNameValueCollectionValue(AccountSectionName, "Name"); }
        }

        public SecureString AdminPassword
        {
            // The constructor may have stored this section encrypted, but reads through the
            // configuration API return the decrypted text.
            get { return Common.Utils.ToSecureString(GetNameValueCollectionValue(AccountSectionName, "Password")); }
        }

        private void Init()
        {
            // Intervals are in seconds, e.g. Interval=300 gives 5 minutes. Excludes is split on
            // commas without trimming, so "a, b" yields "a" and " b"; without it there are none.
            Collectors = new List<ICollectorSettings>
            {                
                new CollectorSettings(
                    "dclogonscollector",
                    Convert.ToInt32(GetNameValueCollectionValue(DcLogonsCollectorName, "MaxEventsPerSession")),
                    TimeSpan.FromSeconds(
                        Convert.ToInt32(GetNameValueCollectionValue(DcLogonsCollectorName, "Interval"))),
                    null),
                new CollectorSettings("objectaccesscollector", Convert.ToInt32(GetNameValueCollectionValue(FsAccessCollectorName, "MaxEventsPerSession")),
                                        TimeSpan.FromSeconds(Convert.ToInt32(GetNameValueCollectionValue(FsAccessCollectorName, "Interval"))),
                                        GetNameValueCollectionValue(FsAccessCollectorName, "Excludes")?.Split(','))
            };
            // MergeTime is in seconds, so MergeTime=30 gives a 30-second merge window.
            CommonCollectorsSettings = new CommonCollectorsSettings(
                TimeSpan.FromSeconds(Convert.ToInt32(GetNameValueCollectionValue(CommonCollectorsName, "MergeTime"))));
            // Runs after all collector values are read. Only the account section is encrypted, and
            // saving requires write access to the configuration file.
            EncryptConfigSection(AccountSectionName);
            Logger.Debug("Configuration: {0}", this);
        }

        /// <summary>
        /// The NameValueCollection indexer returns null for an absent key, which callers pass on
        /// as-is.
        /// </summary>
        private string GetNameValueCollectionValue(string sectionKey, string name)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var ncSection = Common.Utils.GetAs<NameValueCollection>(config.GetSection(sectionKey));
            return ncSection[name];
        }

        private void EncryptConfigSection(string sectionKey)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigurationSection section = config.GetSection(sectionKey);
            // If the section is absent there is nothing to protect.
            if (section == null)
            {
                return;
            }
            // Skipping protected sections keeps repeated startups from re-encrypting, and locked
            // sections cannot be changed here.
            if (!section.SectionInformation.IsProtected && !section.ElementInformation.IsLocked)
            {
                section.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                // Modified mode writes only the changed sections, and false means the file is not
                // saved when unchanged.
                config.Save(ConfigurationSaveMode.Modified, false);
                // Makes later reads in this process load the section again from disk instead of a
                // cached copy.
                ConfigurationManager.RefreshSection(sectionKey);
            }
        }

        public override string ToString()
        {
            // Building this string rereads port and name from the file.
            var result = String.Format("\nadministrative API port: {0}, \n" + "administrative account: {1}, \n" + "collectors merge time: {2}, \n", AdminApiPort, AdminName, CommonCollectorsSettings.MergeTime);
            foreach (var collectorSettings in Collectors)
            {
                result += String.Format("collector id: {0}, \n" + "\tdc logons collect interval: {1}, \n" + "\tdc logons collect max events per session: {2}, \n" + "\texcludes: {3} \n", collectorSettings.Id, collectorSettings.Interval, collectorSettings.MaxEventsPerSession, String.Join(", ", collectorSettings.Excludes));
            }
            return result;
        }
    }
}
