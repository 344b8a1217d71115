/*
 * Server-side front for event sources and collectors, logon and object access events with their
 * counts, file-system object settings, named configuration values, licenses, and group and user
 * reports. Its DcLogonEvent and ObjectAccessEvent are the Interchange types, unlike the internal
 * ones in IDatabaseManager.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Interchange.Reports;
using Lanletec.Core.Interchange.Events;
using DcLogonEvent = Lanletec.Core.Interchange.Events.DcLogonEvent;

namespace Lanletec.Core.Internal.Managers
{
    public interface IServerManager
    {
        void RemoveEventSource(long id);

        void RemoveEventCollector(long sourceId, long id);

        EventSource AddEventSources(string name, EventSourceType type);

        /// <summary>
        /// A collector is added here by name alone, while IDatabaseManager takes a full
        /// EventCollectorDescription.
        /// </summary>
        EventCollector AddEventCollector(long sourceId, string name);

        IEnumerable<DcLogonEvent> GetDcLogonEvents(LogonEventsFilter filter);

        long GetDcLogonEventsCount(LogonEventsFilter filter);

        IEnumerable<ObjectAccessEvent> GetObjectAccessEvents(AccessEventsFilter filter);

        long GetObjectAccessEventsCount(AccessEventsFilter filter);

        IEnumerable<EventSource> GetSources();
        IEnumerable<FsObject> GetFsObjectsConfiguration(string server, string path, ObjectTypes? type, string localPath, int skip, int take);

        /// <summary>
        /// Has no type parameter, unlike GetFsObjectsConfiguration above.
        /// </summary>
        long GetFsObjectsConfigurationCount(string server, string path, string localPath);

        void AddFsObjectsConfigurationTask(long id, string server, string path, string localPath, ObjectTypes type, int auditRights);

        void RemoveFsObjectsConfiguration(long id);

        void SetConfigurationTask(string name, string value);

        string GetConfigurationTask(string name);

        IEnumerable<LicenseInfo> GetLicenses();
        void AddLicense(string license);
        void RemoveLicense(string product);

        IEnumerable<AdObjectsReport> GetGroupsAndUsersReports();
        /// <summary>
        /// Rebuilds every report, while the overload below rebuilds one by id.
        /// </summary>
        void RebuildGroupsAndUsersReports();
        AdObjectsReport GetGroupsReport(string id);
        void RebuildGroupsAndUsersReport(string id);
    }
}
