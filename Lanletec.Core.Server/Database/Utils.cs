/*
 * Converts between the Entity Framework entities of the Persistent namespace and the interchange
 * types used elsewhere in the program. Each conversion creates an empty or constructor-filled
 * target and lets Common.Utils.Update copy every public property of the same name whose type the
 * target can accept. Event sources also carry their collectors, each converted with the collector
 * overload. Logon and object access events add one fixed rule: a missing SID is stored as "N/A"
 * and read back as null. DeleteAll marks every row of a set as deleted on the caller's context.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Server.Database
{
    public static class Utils
    {
        /// <summary>
        /// Collectors are rebuilt as a new list of interchange objects, so changing them later does
        /// not touch the tracked entities.
        /// </summary>
        public static Lanletec.Core.Interchange.EventSources.EventSource ToInterchange(this Persistent.EventSource dbEventSource)
        {
            var interchangeEventSource = new Lanletec.Core.Interchange.EventSources.EventSource(dbEventSource.Id,
                          dbEventSource.Name, dbEventSource.Type, dbEventSource.Roles);

            // Runs after the constructor, so copied properties may overwrite the values set there.
            Common.Utils.Update(dbEventSource, interchangeEventSource);

            // Needs EventCollectors loaded; a null collection throws here.
            interchangeEventSource.Collectors = dbEventSource.EventCollectors.Select(x => x.ToInterchange()).ToList();
           
            return interchangeEventSource;
        }

        /// <summary>
        /// Any entity property with no same-named, assignable counterpart in the description keeps
        /// the value a new entity starts with.
        /// </summary>
        public static Persistent.EventSource ToPersistent(this EventSourceDescription description)
        {
            var dbEventSource = new Persistent.EventSource();
            Common.Utils.Update(description, dbEventSource);
            return dbEventSource;
        }

        /// <summary>
        /// Id and Name go through the constructor, and Update then copies them again along with
        /// every other matching property.
        /// </summary>
        public static Lanletec.Core.Interchange.EventSources.EventCollector ToInterchange(this Persistent.EventCollector dbCollector)
        {
            var collector = new Lanletec.Core.Interchange.EventSources.EventCollector(dbCollector.Id,
                     dbCollector.Name);
            Common.Utils.Update(dbCollector, collector);
            return collector;
        }

        public static Persistent.EventCollector ToPersistent(this EventCollectorDescription description)
        {
            var dbCollector = new Persistent.EventCollector();
            Common.Utils.Update(description, dbCollector);
            return dbCollector;
        }

        /// <summary>
        /// Pairs with the DcLogonEvent ToInterchange below. A round trip turns both "" and null
        /// into "N/A" on store and into null on read, so an empty SID comes back as null rather
        /// than "".
        /// </summary>
        public static Persistent.DcLogonEvent ToPersistent(this DcLogonEvent logonEvent)
        {
            var dbLogon = new Persistent.DcLogonEvent();
            Common.Utils.Update(logonEvent, dbLogon);
            // Applied after the property copy so an empty SID is also stored as "N/A", not just a
            // null one.
            dbLogon.UserSid = !string.IsNullOrEmpty(logonEvent.UserSid) ? logonEvent.UserSid : "N/A";
            return dbLogon;
        }

        public static Persistent.ObjectAccessEvent ToPersistent(this ObjectAccessEvent accessEvent)
        {
            var dbEvent = new Persistent.ObjectAccessEvent();
            Common.Utils.Update(accessEvent, dbEvent);
            // Same placeholder rule as for logon events; ToInterchange for object access events
            // reverses it.
            dbEvent.UserSid = !string.IsNullOrEmpty(accessEvent.UserSid) ? accessEvent.UserSid : "N/A";
            return dbEvent;
        }

        public static DcLogonEvent ToInterchange(this Persistent.DcLogonEvent dbLogonEvent)
        {
            var logonEvent = new DcLogonEvent();
            Common.Utils.Update(dbLogonEvent, logonEvent);
            // Reverses the "N/A" placeholder back to null, compared case-insensitively because the
            // stored value is lower-cased.
            logonEvent.UserSid = !dbLogonEvent.UserSid.Equals("N/A", StringComparison.OrdinalIgnoreCase) ? dbLogonEvent.UserSid : null;
            return logonEvent;
        }

        public static FsObject ToInterchange(this Persistent.FsObject fsObject)
        {
            var iFsObject = new FsObject();
            Common.Utils.Update(fsObject, iFsObject);
            return iFsObject;
        }

        public static Persistent.FsObject ToPersistent(this FsObject fsObject)
        {
            var dbFsObject = new Persistent.FsObject();
            Common.Utils.Update(fsObject, dbFsObject);
            return dbFsObject;
        }

        public static ObjectAccessEvent ToInterchange(this Persistent.ObjectAccessEvent accessEvent)
        {
            var iEvent = new ObjectAccessEvent();
            Common.Utils.Update(accessEvent, iEvent);
            // Any stored casing of the placeholder, such as "n/a", reads back as null.
            iEvent.UserSid = !accessEvent.UserSid.Equals("N/A", StringComparison.OrdinalIgnoreCase) ? accessEvent.UserSid : null;
            return iEvent;
        }

        /// <summary>
        /// Marks every row for deletion by loading them all; nothing is removed until SaveChanges.
        /// </summary>
        public static void DeleteAll<T>(this DbContext context) where T : class
        {
            // Setting the state on each entry means SaveChanges later issues one delete per loaded
            // row.
            foreach (var entity in context.Set<T>())
                context.Entry(entity).State = EntityState.Deleted;
        }
    }
}
