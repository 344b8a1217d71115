/*
 * Turns admin and reporting operations into HTTP requests made through the injected network
 * connector, against a base address built from the settings manager's server address and port.
 * Each method packs its scalar arguments into a string dictionary and sends it with Get, Post or
 * Delete to either the admin or the reports endpoint. Report queries pass a filter object instead
 * of an argument dictionary. Besides the two collaborators no state is kept, and the base URI is
 * rebuilt from current settings on every access, so a changed address or port is used by the next
 * call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Interchange.Reports;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Network;

namespace Lanletec.Core.Client
{
    public class ServerManager : IServerManager
    {
        private readonly INetworkConnector _networkConnector;
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// Only stores the collaborators; nothing is contacted until a member is called.
        /// </summary>
        public ServerManager(INetworkConnector networkConnector, ISettingsManager settingsManager)
        {
            _networkConnector = networkConnector;
            _settingsManager = settingsManager;
        }

        public string ServerAddress
        {
            get { return "https://" + _settingsManager.ServerAddress + ":" + _settingsManager.ServerPort + "/"; }
        }

        public Uri AdminApi
        {
            get { return new Uri(ServerAddress + "api/v1/admin/"); }
        }

        public Uri ReportsApi
        {
            get { return new Uri(ServerAddress + "api/v1/reports/"); }
        }

        #region IServerManager Members

        public void RemoveEventSource(long id)
        {
            // Numbers are formatted with the invariant culture so the id text does not depend on
            // the client's regional settings.
            var args = new Dictionary<string, string>
                       {
                           {"id", id.ToString(CultureInfo.InvariantCulture)}
                       };
            _networkConnector.Delete(AdminApi, "EventSources", args);
        }

        public void RemoveEventCollector(long sourceId, long id)
        {
            // A collector is identified by its source id together with its own id.
            var args = new Dictionary<string, string>
                       {
                           {"eventSourceId", sourceId.ToString(CultureInfo.InvariantCulture)},
                           {"id", id.ToString(CultureInfo.InvariantCulture)}
                       };
            _networkConnector.Delete(AdminApi, "EventCollectors", args);
        }

        public EventSource AddEventSources(string name, EventSourceType type)
        {
            // The enum is sent by its name via ToString, not its numeric value.
            var args = new Dictionary<string, string>
                       {
                           {"name", name},
                           {"type", type.ToString()}
                       };
            // The created source is read back from the response and returned to the caller.
            return _networkConnector.Post<EventSource>(AdminApi, "EventSources", null, args);
        }

        public EventCollector AddEventCollector(long sourceId, string name)
        {
            var args = new Dictionary<string, string>
                       {
                           {"eventSourceId", sourceId.ToString(CultureInfo.InvariantCulture)},
                           {"name", name}
                       };
            return _networkConnector.Post<EventCollector>(AdminApi, "EventCollectors", null, args);
        }

        public IEnumerable<DcLogonEvent> GetDcLogonEvents(LogonEventsFilter filter)
        {
            // The filter goes in the third argument while the argument dictionary is null; the
            // returned list is exposed only as an enumerable.
            return _networkConnector.Post<List<DcLogonEvent>>(ReportsApi, "DomainLogons/all", filter, null);
        }

        public long GetDcLogonEventsCount(LogonEventsFilter filter)
        {
            // Same filter as the listing call, so a count and a page of events describe the same
            // selection.
            return _networkConnector.Post<long>(ReportsApi, "DomainLogons/count", filter, null);
        }

        public IEnumerable<ObjectAccessEvent> GetObjectAccessEvents(AccessEventsFilter filter)
        {
            return _networkConnector.Post<List<ObjectAccessEvent>>(ReportsApi, "ObjectAccesses/all", filter, null);
        }

        public long GetObjectAccessEventsCount(AccessEventsFilter filter)
        {
            return _networkConnector.Post<long>(ReportsApi, "ObjectAccesses/count", filter, null);
        }

        public IEnumerable<EventSource> GetSources()
        {
            return _networkConnector.Get<List<EventSource>>(AdminApi, "EventSources", null, null);
        }

        public void RemoveFsObjectsConfiguration(long id)
        {
            var args = new Dictionary<string, string>
                       {
                           {"id", id.ToString(CultureInfo.InvariantCulture)}
                       };
            _networkConnector.Delete(AdminApi, "FsConfiguration", args);
        }

        public void SetConfigurationTask(string name, string value)
        {
            var args = new Dictionary<string, string>
                       {
                           {"name", name},
                           {"value", value}
                       };
            // The response is requested as a list of file-system objects but is not returned; the
            // caller gets nothing back.
            _networkConnector.Post<List<FsObject>>(AdminApi, "Configuration", null, args);
        }

        public string GetConfigurationTask(string name)
        {
            var args = new Dictionary<string, string>
                       {
                           {"name", name}
                       };
            // The value is fetched as an untyped object and cast with "as", so any result that is
            // not a string yields null instead of an exception.
            return _networkConnector.Get<object>(AdminApi, "Configuration", null, args) as string;
        }

        public IEnumerable<LicenseInfo> GetLicenses()
        {
            return _networkConnector.Get<List<LicenseInfo>>(AdminApi, "Licenses", null, null);
        }

        public void AddLicense(string license)
        {
            var args = new Dictionary<string, string>
                       {
                           {"license", license}
                       };
            // The untyped Post reads no result; callers learn nothing about the stored license.
            _networkConnector.Post(AdminApi, "Licenses", args);
        }

        public void RemoveLicense(string product)
        {
            var args = new Dictionary<string, string>
                       {
                           {"product", product}
                       };
            // Licenses are removed by product name, not by the license text passed to AddLicense.
            _networkConnector.Delete(AdminApi, "Licenses", args);
        }

        public IEnumerable<AdObjectsReport> GetGroupsAndUsersReports()
        {
            return _networkConnector.Get<List<AdObjectsReport>>(ReportsApi, "GroupsAndUsers", null, null);
        }

        public void RebuildGroupsAndUsersReports()
        {
            // Without arguments the rebuild applies to all reports; the overload below narrows it
            // by id.
            _networkConnector.Post(ReportsApi, "GroupsAndUsers/rebuild", null);
        }

        public AdObjectsReport GetGroupsReport(string id)
        {
            var args = new Dictionary<string, string>
                       {
                           {"id", id}
                       };
            // Uses the same path as the full listing; only the id argument selects a single
            // report.
            return _networkConnector.Get<AdObjectsReport>(ReportsApi, "GroupsAndUsers", null, args);
        }

        public void RebuildGroupsAndUsersReport(string id)
        {
            var args = new Dictionary<string, string>
                       {
                           {"id", id}
                       };
            _networkConnector.Post<AdObjectsReport>(ReportsApi, "GroupsAndUsers/rebuild", null, args);
        }

        public IEnumerable<FsObject> GetFsObjectsConfiguration(string server, string path, ObjectTypes? type, string localPath, int skip, int take)
        {
            // Optional filters are added only when non-empty, while skip and take are always sent;
            // server "fs1", empty path, null type, skip 0 and take 50 produce {server: fs1, skip:
            // 0, take: 50}.
            var args = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(server))
            {
                args["server"] = server;
            }
            if (!string.IsNullOrEmpty(path))
            {
                args["path"] = path;
            }
            if (type != null)
            {
                // ToString on the nullable yields the enum member's name, matching how
                // AddFsObjectsConfigurationTask sends the type.
                args["type"] = type.ToString();
            }
            if (!string.IsNullOrEmpty(localPath))
            {
                args["localPath"] = localPath;
            }
            args["skip"] = skip.ToString(CultureInfo.InvariantCulture);
            args["take"] = take.ToString(CultureInfo.InvariantCulture);
            return _networkConnector.Get<List<FsObject>>(AdminApi, "FsConfiguration", null, args);
        }

        public long GetFsObjectsConfigurationCount(string server, string path, string localPath)
        {
            // Takes the same optional filters as the listing but sends no type, skip or take.
            var args = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(server))
            {
                args["server"] = server;
            }
            if (!string.IsNullOrEmpty(path))
            {
                args["path"] = path;
            }
            if (!string.IsNullOrEmpty(localPath))
            {
                args["localPath"] = localPath;
            }
            return _networkConnector.Get<long>(AdminApi, "FsConfiguration/count", null, args);
        }

        public void AddFsObjectsConfigurationTask(long id, string server, string path, string localPath, ObjectTypes type, int auditRights)
        {
            // Unlike the query methods, every value is sent, including null or empty strings;
            // auditRights goes as an invariant decimal integer.
            var args = new Dictionary<string, string>
                       {
                           {"id", id.ToString(CultureInfo.InvariantCulture)},
                           {"server", server},
                           {"path", path},
                           {"localPath", localPath},
                           {"type", type.ToString()},
                           {"auditRights", auditRights.ToString(CultureInfo.InvariantCulture)}
                       };
            _networkConnector.Post(AdminApi, "FsConfiguration", args);
        }

        #endregion
    }
}
