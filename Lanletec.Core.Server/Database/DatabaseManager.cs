namespace Lanletec.Core.Server.Database
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Lanletec.Core.Common;
    using Lanletec.Core.Interchange;
    using Lanletec.Core.Interchange.Configuration;
    using Lanletec.Core.Interchange.EventSources;
    using Lanletec.Core.Interchange.Events;
    using Lanletec.Core.Server.Database.Persistent;

    using NLog;

    using DcLogonEvent = Lanletec.Core.Internal.Events.DcLogonEvent;
    using EventCollector = Lanletec.Core.Interchange.EventSources.EventCollector;
    using EventSource = Lanletec.Core.Interchange.EventSources.EventSource;
    using ObjectAccessEvent = Lanletec.Core.Internal.Events.ObjectAccessEvent;

    /// <summary>
    /// The database manager.
    /// </summary>
    public class DatabaseManager : Lanletec.Core.Internal.Database.IDatabaseManager
    {
        #region Static Fields

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets list of event sources ids
        /// </summary>
        /// <returns> The list of ids <see cref="IEnumerable{long}"/>. </returns>
        public IEnumerable<long> GetEventSourceIds()
        {
            // The whole EventSources set is loaded before the ids are picked out.
            return Context.Using(
                ctx =>
                ctx.EventSources.ToList().Select(x => x.Id).ToList());
        }

        /// <summary>
        /// Get's event source by id.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="EventSource"/>.
        /// </returns>
        public EventSource GetEventSource(long id)
        {
            return Context.Using(
                ctx =>
                    {
                        var source = this.GetDbEventSource(id);

                        if (source == null)
                        {
                            return null;
                        }

                        return source.ToInterchange();
                    });
        }

        /// <summary>
        /// Gets event source collector
        /// </summary>
        /// <param name="eventSourceId">
        /// The event source id.
        /// </param>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// Event source collector <see cref="EventCollector"/>.
        /// </returns>
        public EventCollector GetEventSourceCollector(long eventSourceId, long id)
        {
            var eventSource = this.GetEventSource(eventSourceId);

            if (eventSource == null)
            {
                return null;
            }

            // Null is returned both when the source is missing and when it has no collector with
            // this id.
            return eventSource.Collectors.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Gets event source
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// Event source <see cref="EventSource"/>.
        /// </returns>
        public EventSource GetEventSource(string name, EventSourceType type)
        {
            return Context.Using(
                ctx =>
                    {
                        var source = this.GetDbEventSource(name, type);

                        if (source == null)
                        {
                            return null;
                        }

                        return source.ToInterchange();
                    });
        }

        /// <summary>
        /// Adds event source
        /// </summary>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <returns>
        /// Created event source <see cref="EventSource"/>.
        /// </returns>
        public EventSource AddEventSource(EventSourceDescription description)
        {
            Logger.Debug("Trying create event source '{0}'", description);

            Context.Save(
                ctx =>
                    {
                        ctx.EventSources.Add(description.ToPersistent());
                    });

            Logger.Debug("Event source '{0}' added successfully", description.Name);

            // The new source is read back by name and type to return it with its assigned id.
            return this.GetEventSource(description.Name, description.Type);
        }

        /// <summary>
        /// Updates event source
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        public void UpdateEventSource(long id, EventSourceDescription description)
        {
            Logger.Trace("Trying update event source '{1}' with '{0}'", id, description);

            Context.Save(
                ctx =>
                    {
                        var eventSource = this.GetDbEventSource(id);
                        if (eventSource == null)
                        {
                            throw new Exception(string.Format("Event source '{0}' not registered", description.Name));
                        }

                        Lanletec.Core.Common.Utils.Update(description, eventSource);
                    });

            Logger.Trace("Event source '{0}' updated successfully", id);
        }

        /// <summary>
        /// Deletes event source and related remote sync configuration and events
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        public void DeleteEventSource(long id)
        {
            Logger.Debug("Trying to delete event source '{0}'", id);

            Context.Save(ctx =>
                {
                    // First throws when the id is unknown, whereas the other methods return null
                    // or throw their own message.
                    var eventSource = ctx.EventSources.First(x => x.Id == id);

                    // Collectors and both kinds of events belonging to the source are removed in
                    // the same save as the source itself.
                    eventSource.EventCollectors.ToList().ForEach(x => ctx.EventCollectors.Remove(x));
                    ctx.DcLogonEvents.RemoveRange(ctx.DcLogonEvents.Where(x => x.EventSourceId == id));
                    ctx.ObjectAccessEvents.RemoveRange(ctx.ObjectAccessEvents.Where(x => x.EventSourceId == id));

                    ctx.EventSources.Remove(eventSource);
                });

            Logger.Debug("Event source '{0}' deleted successfully", id);
        }

        /// <summary>
        /// Adds event source collector
        /// </summary>
        /// <param name="eventSourceId">
        /// The event source id.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <returns>
        /// Added collector <see cref="EventCollector"/>.
        /// </returns>
        public EventCollector AddEventSourceCollector(long eventSourceId, EventCollectorDescription description)
        {
            Logger.Debug("Trying create collector '{0}' for event source '{1}'", description, eventSourceId);

            Context.Save(
                ctx =>
                    {
                        var eventSource = this.GetDbEventSource(eventSourceId);
                        if (eventSource == null)
                        {
                            throw new Exception(string.Format("Event source '{0}' not registered", eventSourceId));
                        }

                        // Collector names must be unique within a source; adding a duplicate name
                        // throws.
                        var collector = eventSource.EventCollectors.FirstOrDefault(x => x.Name == description.Name);

                        if (collector != null)
                        {
                            throw new Exception(
                                string.Format(
                                    "Collector '{0}' for event source '{1}' already registered",
                                    description,
                                    eventSourceId));
                        }

                        eventSource.EventCollectors.Add(description.ToPersistent());
                    });

            Logger.Debug("Collector '{0}' added successfully", description.Name);

            // The source is read again to get the id assigned by the database. Single depends on
            // the name being unique within the source.
            return this.GetEventSource(eventSourceId).Collectors.Single(x => x.Name == description.Name);
        }

        /// <summary>
        /// Updates event source collector
        /// </summary>
        /// <param name="eventSourceId">
        /// The event source id.
        /// </param>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        public void UpdateEventSourceCollector(long eventSourceId, long id, EventCollectorDescription description)
        {
            Logger.Trace("Trying update collector '{0}' for event source '{1}'", description, eventSourceId);

            Context.Save(
                ctx =>
                    {
                        var eventSource = this.GetDbEventSource(eventSourceId);
                        if (eventSource == null)
                        {
                            throw new Exception(string.Format("Event source '{0}' not registered", eventSourceId));
                        }

                        // The collector is looked up by its id, so its name can change.
                        var collector = eventSource.EventCollectors.FirstOrDefault(x => x.Id == id);

                        if (collector == null)
                        {
                            throw new Exception(
                                string.Format(
                                    "Collector '{0}' for event source '{1}' not registered",
                                    description,
                                    eventSourceId));
                        }

                        Lanletec.Core.Common.Utils.Update(description, collector);
                    });

            Logger.Trace("Collector '{0}' updated successfully", id);
        }

        /// <summary>
        /// Deletes event source collector.
        /// </summary>
        /// <param name="eventSourceId">
        /// The event source id.
        /// </param>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <exception cref="Exception">
        /// </exception>
        public void DeleteEventSourceCollector(long eventSourceId, long id)
        {
            Logger.Debug("Trying to delete collector '{0}' for event source '{1}'", id, eventSourceId);

            Context.Save(
                ctx =>
                    {
                        var eventSource = this.GetDbEventSource(eventSourceId);

                        if (eventSource == null)
                        {
                            throw new Exception(string.Format("Event source '{0}' not registered", eventSourceId));
                        }

                        var collector = eventSource.EventCollectors.FirstOrDefault(x => x.Id == id);

                        if (collector != null)
                        {
                            // The collector is removed from both the set and the source's
                            // collection. An unknown collector id is ignored without an error.
                            ctx.EventCollectors.Remove(collector);
                            eventSource.EventCollectors.Remove(collector);
                        }
                    });

            Logger.Debug("Collector '{0}' deleted successfully", id);
        }

        /// <summary>
        /// Gets base query
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <returns>
        /// Query <see cref="IQueryable{DcLogonEvent}"/>.
        /// </returns>
        private IQueryable<Persistent.DcLogonEvent> GetBaseQuery(LogonEventsFilter filter)
        {
            return Context.Using(
                ctx =>
                    {
                        // The raw SQL is picked by the non-business-hours flag because
                        // GetDcLogonEvents skips that flag whenever a base query is passed in. The
                        // flag counts only when it has a value and that value is true; null and
                        // false both use the unfiltered statement.
                        var query = filter.NonBusinessHours == true
                                        ? @"select * from (select * from DcLogonEvents where NonBusinessHours = 1 order by Time asc) group by UserName"
                                        : @"select * from (select * from DcLogonEvents order by Time asc) group by UserName";
                        // The SQL result is wrapped as a queryable so the usual filters, ordering
                        // and paging can be chained onto it. The caller's filter values are never
                        // put into this SQL text.
                        return ctx.DcLogonEvents.SqlQuery(query).AsQueryable();
                    });
        }

        /// <summary>
        /// Gets logon events
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <returns>
        /// Logon events <see cref="IEnumerable{DcLogonEvent}"/>.
        /// </returns>
        public IEnumerable<DcLogonEvent> GetDcLogonEvents(LogonEventsFilter filter)
        {
            Logger.Trace("Trying to get logon events by filter '{0}'", filter);

            // The outer ToList forces the deferred Select to run, so the caller gets a finished
            // list and not one that still has to be evaluated.
            var result = Context.Using(
                ctx =>
                    {
                        IQueryable<Persistent.DcLogonEvent> queryBase = null;

                        // OnlyLastLogons counts only when it has a value and that value is true.
                        // When it is null or false, the base query stays null and the whole
                        // DcLogonEvents table is searched.
                        if (filter.OnlyLastLogons == true)
                        {
                            queryBase = this.GetBaseQuery(filter);
                        }

                        // The remaining filter fields are applied on top of whichever base was
                        // chosen, so the grouped SQL and the plain table both get the same time,
                        // user and computer conditions.
                        queryBase = this.GetDcLogonEvents(ctx, queryBase, filter);

                        // Events are ordered newest first before Skip and Take, so each page is a
                        // fixed slice of that order. ToList runs the query before ToInterchange,
                        // because the conversion is a plain method and LINQ to Entities cannot
                        // translate it into SQL.
                        return
                            queryBase.OrderByDescending(x => x.Time).Skip(filter.Skip).Take(filter.Take).ToList().Select(
                                x => x.ToInterchange());
                    }).ToList();

            Logger.Trace("Got {0} logon events", result.Count());

            return result;
        }

        /// <summary>
        /// Gets logon events count
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <returns>
        /// Logon events count <see cref="int"/>.
        /// </returns>
        public long GetDcLogonEventsCount(LogonEventsFilter filter)
        {
            Logger.Trace("Trying to get logon events count by filter '{0}'", filter);

            var result = Context.Using(
                ctx =>
                    {
                        IQueryable<Persistent.DcLogonEvent> queryBase = null;

                        // This uses the same rule as GetDcLogonEvents, so the count matches the
                        // total number of rows behind the paged results for the same filter.
                        if (filter.OnlyLastLogons == true)
                        {
                            queryBase = this.GetBaseQuery(filter);
                        }

                        var query = this.GetDcLogonEvents(ctx, queryBase, filter);

                        return query.Count();
                    });

            Logger.Trace("Have {0} logon events", result);

            return result;
        }

        /// <summary>
        /// Gets logon events
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="baseQuery">
        /// The base query.
        /// </param>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <returns>
        /// Logon events <see cref="IQueryable{DcLogonEvent}"/>.
        /// </returns>
        private IQueryable<Persistent.DcLogonEvent> GetDcLogonEvents(
            Context context,
            IQueryable<Persistent.DcLogonEvent> baseQuery,
            LogonEventsFilter filter)
        {
            // The bounds are compared in UTC, the form event times are stored in.
            var from = filter.From?.ToUniversalTime();
            var to = filter.To?.ToUniversalTime();

            // From is always applied and its bound is inclusive. Every later condition narrows
            // this query; none of them widens it.
            IQueryable<Persistent.DcLogonEvent> query = baseQuery == null
                                                            ? context.DcLogonEvents.Where(
                                                                x => x.Time >= from)
                                                            : baseQuery.Where(x => x.Time >= from);

            if (filter.To.HasValue)
            {
                // The upper bound is inclusive, so an event stamped exactly at To is returned. A
                // null To leaves the range open at the top.
                query = query.Where(x => x.Time <= to);
            }

            if (filter.IsSuccessful.HasValue)
            {
                query = query.Where(x => x.IsSuccessful == filter.IsSuccessful);
            }

            if (filter.UserDomain != null)
            {
                // All text filters use Contains, so they match substrings. For example, a UserName
                // filter of "adm" matches "admin" and "sysadm". A null filter adds no condition.
                query = query.Where(x => x.UserDomain.Contains(filter.UserDomain));
            }

            if (filter.UserName != null)
            {
                query = query.Where(x => x.UserName.Contains(filter.UserName));
            }

            if (filter.TargetComputerName != null)
            {
                query = query.Where(x => x.TargetComputerName.Contains(filter.TargetComputerName));
            }

            if (filter.TargetComputerIp != null)
            {
                query = query.Where(x => x.TargetComputerIp.Contains(filter.TargetComputerIp));
            }

            if (filter.SourceComputerName != null)
            {
                query = query.Where(x => x.SourceComputerName.Contains(filter.SourceComputerName));
            }

            if (filter.SourceComputerIp != null)
            {
                query = query.Where(x => x.SourceComputerIp.Contains(filter.SourceComputerIp));
            }

            if (filter.Type.HasValue)
            {
                // Both sides are cast to int? so the enum comparison is made on the stored integer
                // values.
                query = query.Where(x => (int?)x.Type == (int?)filter.Type);
            }

            // IncludeMembers and its Users list must not be null. An empty list puts no limit on
            // users; a non-empty list keeps only events whose UserSid is in it.
            if (filter.IncludeMembers.Users.Any())
            {
                query = query.Where(x => filter.IncludeMembers.Users.Contains(x.UserSid));
            }

            // With a base query, the non-business-hours condition is already part of the SQL, so
            // it is not added here a second time.
            if (baseQuery == null)
            {
                // Only a true flag filters. False or null returns events from every hour.
                if (filter.NonBusinessHours == true)
                {
                    query = query.Where(x => x.NonBusinessHours == filter.NonBusinessHours);
                }
            }

            return query;
        }

        /// <summary>
        /// Adds logon event
        /// </summary>
        /// <param name="logonEvent">
        /// The logon event.
        /// </param>
        public void AddDcLogonEvent(DcLogonEvent logonEvent)
        {
            Logger.Trace("Trying to add logon event {0}", logonEvent);

            Context.Save(
                ctx =>
                    {
                        ctx.DcLogonEvents.Add(logonEvent.ToPersistent());
                    });

            Logger.Trace("Event added");
        }

        /// <summary>
        /// Gets access events
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <returns>
        /// The list of access events <see cref="IEnumerable{ObjectAccessEvent}"/>.
        /// </returns>
        public IEnumerable<ObjectAccessEvent> GetObjectAccessEvents(AccessEventsFilter filter)
        {
            Logger.Trace("Trying to get access events by filter '{0}'", filter);

            var result = Context.Using(
                ctx =>
                    {
                        var query = this.GetObjectAccessEvents(ctx, filter);

                        return
                            query.OrderByDescending(x => x.Time).Skip(filter.Skip).Take(filter.Take).ToList().Select(
                                x => x.ToInterchange());
                    }).ToList();

            Logger.Trace("Got {0} access events", result.Count());

            return result;
        }

        /// <summary>
        /// Gets access events count
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <returns>
        /// The access events count <see cref="int"/>.
        /// </returns>
        public long GetObjectAccessEventsCount(AccessEventsFilter filter)
        {
            Logger.Trace("Trying to get access events count by filter '{0}'", filter);

            var result = Context.Using(
                ctx =>
                    {
                        var query = this.GetObjectAccessEvents(ctx, filter);

                        return query.Count();
                    });

            Logger.Trace("Have {0} access events", result);

            return result;
        }

        /// <summary>
        /// Gets access events
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <returns>
        /// The list of access events <see cref="IQueryable{ObjectAccessEvent}"/>.
        /// </returns>
        private IQueryable<Persistent.ObjectAccessEvent> GetObjectAccessEvents(Context context, AccessEventsFilter filter)
        {
            // From is always applied and its bound is inclusive, the same as for logon events, and
            // both bounds are compared in UTC.
            var from = filter.From?.ToUniversalTime();
            var to = filter.To?.ToUniversalTime();
            IQueryable<Persistent.ObjectAccessEvent> query = context.ObjectAccessEvents.Where(x => x.Time >= from);

            if (filter.To.HasValue)
            {
                query = query.Where(x => x.Time <= to);
            }

            if (filter.Name != null)
            {
                // Only the column is lowercased, so the filter value must be lowercase for the
                // match to ignore case. The Source filter below follows the same rule.
                query = query.Where(x => x.Name.ToLower().Contains(filter.Name));
            }

            if (filter.IsSuccessful.HasValue)
            {
                query = query.Where(x => x.IsSuccessful == filter.IsSuccessful);
            }

            if (filter.UserDomain != null)
            {
                query = query.Where(x => x.UserDomain.Contains(filter.UserDomain));
            }

            if (filter.UserName != null)
            {
                query = query.Where(x => x.UserName.Contains(filter.UserName));
            }

            if (filter.Type.HasValue)
            {
                query = query.Where(x => (int?)x.Type == (int?)filter.Type);
            }

            if (filter.Source != null)
            {
                query = query.Where(x => x.Source.ToLower().Contains(filter.Source));
            }

            if (filter.Server != null)
            {
                query = query.Where(x => x.Server.Contains(filter.Server));
            }

            if (filter.AccessMask.HasValue)
            {
                // Any shared bit is enough for a match. For example, a filter mask of 0x3 matches
                // an event with mask 0x2, but not one with mask 0x4.
                query = query.Where(x => (x.AccessMask & filter.AccessMask) != 0);
            }

            if (filter.NonBusinessHours == true)
            {
                query = query.Where(x => x.NonBusinessHours == filter.NonBusinessHours);
            }

            // IncludeMembers.Users must not be null. An empty list puts no limit on users.
            if (filter.IncludeMembers.Users.Any())
            {
                query = query.Where(x => filter.IncludeMembers.Users.Contains(x.UserSid));
            }

            return query;
        }

        /// <summary>
        /// Adds object access event
        /// </summary>
        /// <param name="accessEvent">
        /// The access event.
        /// </param>
        public void AddObjectAccessEvent(ObjectAccessEvent accessEvent)
        {
            Logger.Trace("Trying to add object access event {0}", accessEvent);

            Context.Save(
                ctx =>
                    {
                        ctx.ObjectAccessEvents.Add(accessEvent.ToPersistent());
                    });

            Logger.Trace("Event added");
        }

        /// <summary>
        /// Gets file system objects count
        /// </summary>
        /// <param name="server">
        /// The server.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="localpath">
        /// The localpath.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The file system objects count<see cref="int"/>.
        /// </returns>
        public long GetFsObjectsCount(
            string server,
            string path,
            ObjectTypes? type,
            string localpath,
            FsObjectStates? state)
        {
            Logger.Trace("Trying to get fs objects count");

            var result = Context.Using(ctx => this.GetFsObjects(ctx, server, path, type, localpath, state).Count());

            Logger.Trace("Got {0} objects", result);

            return result;
        }

        /// <summary>
        /// Gets file system objects
        /// </summary>
        /// <param name="server">
        /// The server.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="localpath">
        /// The localpath.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <param name="skip">
        /// The skip.
        /// </param>
        /// <param name="take">
        /// The take.
        /// </param>
        /// <returns>
        /// The file system objects<see cref="IEnumerable{FsObject}"/>.
        /// </returns>
        public IEnumerable<Lanletec.Core.Interchange.Configuration.FsObject> GetFsObjects(
            string server,
            string path,
            ObjectTypes? type,
            string localpath,
            FsObjectStates? state,
            int skip,
            int take)
        {
            Logger.Trace("Trying to get fs objects");

            var result = Context.Using(
                ctx =>
                this.GetFsObjects(ctx, server, path, type, localpath, state).OrderBy(x => x.Path).Skip(skip).Take(take)
                    .ToList().Select(x => x.ToInterchange())).ToList();

            Logger.Trace("Got {0} objects", result.Count());

            return result;
        }

        /// <summary>
        /// Adds or updates file system object
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="server">
        /// The server.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="localPath">
        /// The local path.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="auditRights">
        /// The audit rights.
        /// </param>
        public void AddFsObject(long id, string server, string path, string localPath, ObjectTypes type, int auditRights)
        {
            Logger.Trace("Trying to add file system object {0}", path);

            Context.Save(
                ctx =>
                    {
                        // A non-negative id means the object is updated; a negative id means a new
                        // object is added. Single throws when no row has the given id.
                        if (id >= 0)
                        {
                            var fsObject = ctx.FsObjectsConfiguration.Single(x => x.Id == id);

                            // Server is stored lowercased so that the lowercased substring filter
                            // in GetFsObjects matches it. The server argument must not be null.
                            fsObject.Server = server.ToLower();
                            fsObject.Path = path;
                            fsObject.LocalPath = localPath;
                            fsObject.Type = type;
                            fsObject.AuditRights = auditRights;
                            // An update clears the error and renews Verified, but leaves State as
                            // it was.
                            fsObject.ErrorMessage = string.Empty;
                            fsObject.Verified = DateTime.UtcNow;
                        }
                        else
                        {
                            ctx.FsObjectsConfiguration.Add(
                                new Persistent.FsObject
                                    {
                                        Server = server.ToLower(),
                                        Path = path,
                                        LocalPath = localPath,
                                        Type = type,
                                        AuditRights = auditRights,
                                        State = FsObjectStates.Failed,
                                        Verified = DateTime.UtcNow
                                    });
                        }
                    });

            Logger.Trace("Object added");
        }

        /// <summary>
        /// Deletes file system object
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        public void DeleteFsObject(long id)
        {
            Logger.Trace("Trying to delete file system object id {0}", id);

            // The result is kept outside the save lambda so that, once the save finishes, the
            // method can log whether a row was removed. A missing id only produces a warning.
            Persistent.FsObject fsObject = null;

            Context.Save(
                ctx =>
                    {
                        fsObject = ctx.FsObjectsConfiguration.FirstOrDefault(x => x.Id == id);

                        if (fsObject != null)
                        {
                            ctx.FsObjectsConfiguration.Remove(fsObject);
                        }
                    });

            if (fsObject != null)
            {
                Logger.Trace("Object deleted");
                return;
            }

            Logger.Warn("Object with id {0} not found", id);
        }

        /// <summary>
        /// Gets configuration value
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns></returns>
        public string GetFromConfiguration(string name)
        {
            // Names are lowercased for both storage and lookup, so "Key" and "KEY" refer to the
            // same entry. A null name throws here.
            name = name.ToLower();

            return Context.Using(
                ctx =>
                    {
                        var config =
                            ctx.Configurations.FirstOrDefault(
                                x => x.Name == name);

                        if (config != null)
                        {
                            return config.Value;
                        }

                        // An unknown name gives null, not an empty string.
                        return null;
                    });
        }

        /// <summary>
        /// Adds configuration value
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void AddToConfiguration(string name, string value)
        {
            // The name is lowercased the same way as in GetFromConfiguration, so a value saved
            // here can be read back with any casing. An existing entry is overwritten, not
            // duplicated.
            name = name.ToLower();

            Context.Save(ctx =>
                {
                    var config =
                        ctx.Configurations.FirstOrDefault(
                            x => x.Name == name);

                    if (config != null)
                    {
                        config.Value = value;
                    }
                    else
                    {
                        ctx.Configurations.Add(new Persistent.Configuration { Name = name, Value = value });
                    }
                });
        }

        /// <summary>
        /// Adds product license.
        /// </summary>
        /// <param name="product">
        /// The product.
        /// </param>
        /// <param name="license">
        /// The license.
        /// </param>
        public void AddLicense(string product, string license)
        {
            Logger.Trace("Trying to add license for '{0}'", product);

            // Products are lowercased so each product has at most one license row. A second call
            // replaces the stored data.
            product = product.ToLower();

            Context.Save(
                ctx =>
                {
                    var existedLicense = ctx.Licenses.FirstOrDefault(x => x.Product == product);

                    if (existedLicense != null)
                    {
                        existedLicense.Data = license;
                    }
                    else
                    {
                        ctx.Licenses.Add(new LicenseInfo { Product = product, Data = license });
                    }
                });

            Logger.Trace("License for '{0}' added", product);
        }

        /// <summary>
        /// Deletes product license.
        /// </summary>
        /// <param name="product">
        /// The product.
        /// </param>
        public void DeleteLicense(string product)
        {
            Logger.Trace("Trying to delete license for '{0}'", product);

            // The product is lowercased to match how AddLicense stores it. An unknown product is
            // ignored, and the method still logs success.
            product = product.ToLower();

            Context.Save(
                ctx =>
                {
                    var existedLicense = ctx.Licenses.FirstOrDefault(x => x.Product == product);

                    if (existedLicense != null)
                    {
                        ctx.Licenses.Remove(existedLicense);
                    }
                });

            Logger.Trace("License for '{0}' deleted", product);
        }

        /// <summary>
        /// Gets product licenses.
        /// </summary>
        /// <returns>
        /// Product licenses <see cref="IEnumerable{string}"/>.
        /// </returns>
        public IEnumerable<string> GetLicenses()
        {
            Logger.Trace("Trying to get licenses");

            var result = Context.Using(
                ctx =>
                {
                    return ctx.Licenses.Select(x => x.Data).ToList();
                });

            Logger.Trace("Got {0} licenses", result.Count());

            return result;
        }

        /// <summary>
        /// Gets file system objects
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="server">
        /// The server.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="localpath">
        /// The localpath.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The file system objects<see cref="IQueryable{FsObject}"/>.
        /// </returns>
        private IQueryable<Persistent.FsObject> GetFsObjects(Context context, string server, string path, ObjectTypes? type, string localpath, FsObjectStates? state)
        {
            // The filter values are lowercased to match the lowercased columns, which makes every
            // text filter a case-insensitive substring test.
            if (server != null)
            {
                server = server.ToLower();
            }

            if (path != null)
            {
                path = path.ToLower();
            }

            if (localpath != null)
            {
                localpath = localpath.ToLower();
            }

            // Rows with a null Path are never returned or counted.
            var query = context.FsObjectsConfiguration.Where(x => x.Path != null);

            if (server != null)
            {
                query = query.Where(x => x.Server.ToLower().Contains(server));
            }

            if (path != null)
            {
                query = query.Where(x => x.Path.ToLower().Contains(path));
            }

            if (localpath != null)
            {
                query = query.Where(x => x.LocalPath.ToLower().Contains(localpath));
            }

            if (state.HasValue)
            {
                // A null state or type adds no condition. Otherwise the stored integer values are
                // compared.
                query = query.Where(x => (int?)x.State == (int?)state);
            }

            if (type.HasValue)
            {
                query = query.Where(x => (int?)x.Type == (int?)type);
            }

            return query;
        }

        private void Clear()
        {
            Context.Save(
                ctx =>
                    {
                        Utils.DeleteAll<Persistent.EventSource>(ctx);
                        Utils.DeleteAll<Persistent.EventCollector>(ctx);
                        Utils.DeleteAll<Persistent.DcLogonEvent>(ctx);
                        Utils.DeleteAll<Persistent.ObjectAccessEvent>(ctx);
                        Utils.DeleteAll<Persistent.FsObject>(ctx);
                        Utils.DeleteAll<Persistent.Configuration>(ctx);
                        Utils.DeleteAll<LicenseInfo>(ctx);
                    });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets event source
        /// </summary>
        /// <param name="eventSource">
        /// The event source.
        /// </param>
        /// <returns>
        /// Event source <see cref="Lanletec.Core.Server.Database.Persistent.EventSource"/>.
        /// </returns>
        public Persistent.EventSource GetDbEventSource(EventSource eventSource)
        {
            return this.GetDbEventSource(eventSource.Name, eventSource.Type);
        }

        /// <summary>
        /// Gets event source
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The event source <see cref="Lanletec.Core.Server.Database.Persistent.EventSource"/>.
        /// </returns>
        public Persistent.EventSource GetDbEventSource(long id)
        {
            Logger.Trace("Trying to find event source '{0}'", id);

            // Each lookup runs in its own Context.Using call. A null result means no source has
            // this id.
            var result = Context.Using(ctx => ctx.EventSources.FirstOrDefault(x => x.Id == id));

            Logger.Trace(result != null ? string.Format("Event source: {0} found", result) : "Event source was not found");

            return result;
        }

        /// <summary>
        /// Gets event source
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <returns>
        /// The event source <see cref="Lanletec.Core.Server.Database.Persistent.EventSource"/>.
        /// </returns>
        public Persistent.EventSource GetDbEventSource(string name, EventSourceType type)
        {
            Logger.Trace("Trying to find event source '{0}' type '{1}'", name, type);

            // Lookups lowercase the name, so a source is found only if its stored name is
            // lowercase. A null name throws here.
            name = name.ToLower();

            var result = Context.Using(ctx => ctx.EventSources.FirstOrDefault(x => x.Name == name && (int)x.Type == (int)type));

            Logger.Trace(result != null ? string.Format("Event source: {0} found", result) : "Event source was not found");

            return result;
        }

        #endregion
    }
}
