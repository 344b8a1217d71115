/*
 * Storage contract for event sources and their collectors, logon and object access events,
 * file-system object settings, named configuration values and licenses. Events are written one at
 * a time and read back through filter objects. Each event query is paired with a count method over
 * the same filter, so callers can page. The event types here are the Internal.Events ones, chosen
 * by the aliases above.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Internal.Events;
using DcLogonEvent = Lanletec.Core.Internal.Events.DcLogonEvent;
using ObjectAccessEvent = Lanletec.Core.Internal.Events.ObjectAccessEvent;

namespace Lanletec.Core.Internal.Database
{
    #region Usings

    #endregion

    /// <summary>
    ///     The DatabaseManager interface.
    /// </summary>
    public interface IDatabaseManager
    {
        IEnumerable<long> GetEventSourceIds();

        EventSource GetEventSource(long id);
        /// <summary>
        /// A collector is addressed by its event source id together with its own id.
        /// </summary>
        EventCollector GetEventSourceCollector(long eventSourceId, long id);
        EventSource GetEventSource(string name, EventSourceType type);
        EventSource AddEventSource(EventSourceDescription description);

        void UpdateEventSource(long id, EventSourceDescription description);

        void DeleteEventSource(long id);

        EventCollector AddEventSourceCollector(long eventSourceId, EventCollectorDescription description);

        void UpdateEventSourceCollector(long eventSourceId, long id, EventCollectorDescription description);

        void DeleteEventSourceCollector(long eventSourceId, long id);

        IEnumerable<DcLogonEvent> GetDcLogonEvents(LogonEventsFilter filter);

        long GetDcLogonEventsCount(LogonEventsFilter filter);

        void AddDcLogonEvent(DcLogonEvent logonEvent);

        IEnumerable<ObjectAccessEvent> GetObjectAccessEvents(AccessEventsFilter filter);

        long GetObjectAccessEventsCount(AccessEventsFilter filter);

        void AddObjectAccessEvent(ObjectAccessEvent accessEvent);

        /// <summary>
        /// Unlike GetFsObjects, none of these filters has a default, so callers must pass each one,
        /// even as null.
        /// </summary>
        long GetFsObjectsCount(string server, string path, ObjectTypes? type, string localpath, FsObjectStates? state);

        /// <summary>
        /// Here take defaults to int.MaxValue, so leaving it out asks for every match after skip.
        /// </summary>
        IEnumerable<FsObject> GetFsObjects(string server, string path = null, ObjectTypes? type = null, string localpath = null,
            FsObjectStates? state = null, int skip = 0, int take = int.MaxValue);

        void AddFsObject(long id, string server, string path, string localPath, ObjectTypes type, int auditRights);
        void DeleteFsObject(long id);
        string GetFromConfiguration(string name);
        void AddToConfiguration(string name, string value);
        /// <summary>
        /// Licenses are keyed by product, so DeleteLicense takes only the product name.
        /// </summary>
        void AddLicense(string product, string license);
        void DeleteLicense(string product);
        IEnumerable<string> GetLicenses();
    }
}
