/*
 * Supplies client settings from two sources: the server address, port and events page size come
 * from named sections of the executable's configuration file, while the welcome-screen flag is
 * read from and written to through RegistryHelper. Each configuration property reopens the
 * configuration on every read, so nothing is cached. Construction logs a summary of the
 * configuration values, which reads them all at once.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using NLog;
using Lanletec.Core.Common;

namespace Lanletec.Core.Client
{
    public class SettingsManager : ISettingsManager
    {
        private const String AdvancesSectionName = "appConfiguration/advanced";
        private const String ServerConnectionSectionName = "appConfiguration/serverConnection";

        public SettingsManager()
        {
            // Formatting this calls ToString, so any failure reading the configuration surfaces
            // here, from the constructor.
            Logger.Debug("Configuration: {0}", this);
        }

        public String ServerAddress
        {
            get { return GetNameValueCollectionValue(ServerConnectionSectionName, "Address"); }
        }

        public Int32 ServerPort
        {
            // A missing key gives a null string, which Convert.ToInt32 turns into 0.
            get { return Convert.ToInt32(GetNameValueCollectionValue(ServerConnectionSectionName, "Port")); }
        }

        public Int32 EventsPageSize
        {
            get { return Convert.ToInt32(GetNameValueCollectionValue(AdvancesSectionName, "EventsPageSize")); }
        }

        public Boolean ShowWelcomeScreen
        {
            get
            {
                try
                {
                    // Convert.ToBoolean ignores case, so the "True" or "False" written by the
                    // setter parses back.
                    return Convert.ToBoolean(RegistryHelper.GetValue("ShowWelcomeScreen", "true"));
                }
                catch (Exception x)
                {
                    Logger.Error(x, "Can't get ShowWelcomeScreen setting");
                }
                // Any read or parse failure is logged and treated as false.
                return false;
            }

            set
            {
                try
                {
                    // Failures are only logged; the caller is not told the value was not stored.
                    RegistryHelper.SetValue("ShowWelcomeScreen", value.ToString());
                }
                catch (Exception x)
                {
                    Logger.Error(x, "Can't set ShowWelcomeScreen setting");
                }
            }
        }

        private String GetNameValueCollectionValue(String sectionKey, String name)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            NameValueCollection section = Common.Utils.GetAs<NameValueCollection>(config.GetSection(sectionKey));
            // NameValueCollection returns null for a name not present in the section.
            return section[name];
        }

        public override String ToString()
        {
            return String.Format("server connection: https://{0}:{1}" + "\n" + "events page size: {2}",
                ServerAddress, ServerPort, EventsPageSize);
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
