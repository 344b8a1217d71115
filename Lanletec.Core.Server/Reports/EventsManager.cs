/*
 * Answers domain logon and object access event queries from the database and converts each row
 * into an interchange event object. Before any query or count runs, a filter's included group
 * names are rewritten in place into the member user SIDs of those groups. Member lists are fetched
 * per group in parallel and cached by group name. The file also defines simple holder types for
 * cached groups, users and trees of directory objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanletec.Core.Common;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.Events;
using Lanletec.Core.Internal.Reports;
using Lanletec.Core.Interchange.Events;
using System.Collections.Concurrent;

namespace Lanletec.Core.Server.Reports
{
    public class EventsManager : IEventsManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IDatabaseManager _databaseManager;

        private readonly IGroupsAndUsersReportsManager _groupsAndUsersReportsManager;

        /// <summary>
        /// Keyed by group name; an entry expires after ten seconds without being read (sliding
        /// expiration), so membership changes show up soon after a group goes idle.
        /// </summary>
        private readonly MemoryCacheWrapper<string, IEnumerable<Interchange.AD.User>> _groupToUsersCache;

        public EventsManager(IDatabaseManager databaseManager, IGroupsAndUsersReportsManager groupsAndUsersReportsManager)
        {
            _databaseManager = databaseManager;
            _groupsAndUsersReportsManager = groupsAndUsersReportsManager;
            _groupToUsersCache = new MemoryCacheWrapper<string, IEnumerable<Interchange.AD.User>>("Group to users cache", null)
            {
                CacheItemPolicy =
                    new System.Runtime.Caching.CacheItemPolicy {SlidingExpiration = TimeSpan.FromSeconds(10)}
            };
        }

        public IEnumerable<Interchange.Events.DcLogonEvent> GetDomainLogonEvents(LogonEventsFilter filter)
        {
            // Must run before the query so the database sees the expanded user SID list rather
            // than only the group names.
            ProceedIncludeFilter(filter);

            // ToList runs the query and the field-by-field copy here, so callers get a finished
            // list and not a deferred query.
            return _databaseManager.GetDcLogonEvents(filter).Select(x => new Interchange.Events.DcLogonEvent
            {
                Time = x.Time,
                Type = x.Type,
                IsSuccessful = x.IsSuccessful,
                UserDomain = x.UserDomain,
                UserName = x.UserName,
                UserSid = x.UserSid,
                SourceComputerIp = x.SourceComputerIp,
                SourceComputerName = x.SourceComputerName,
                TargetComputerIp = x.TargetComputerIp,
                TargetComputerName = x.TargetComputerName
            }).ToList();
        }

        public long GetDomainLogonEventsCount(LogonEventsFilter filter)
        {
            // Counts use the same expansion, so a count matches the list that the same filter
            // would return.
            ProceedIncludeFilter(filter);

            return _databaseManager.GetDcLogonEventsCount(filter);
        }

        public IEnumerable<Interchange.Events.ObjectAccessEvent> GetObjectAccessEvents(AccessEventsFilter filter)
        {
            ProceedIncludeFilter(filter);

            return _databaseManager.GetObjectAccessEvents(filter).Select(x => new Interchange.Events.ObjectAccessEvent
            {
                Time = x.Time,
                IsSuccessful = x.IsSuccessful,
                UserDomain = x.UserDomain,
                UserName = x.UserName,
                UserSid = x.UserSid,
                Type = x.Type,
                Name = x.Name,
                Source = x.Source,
                Server = x.Server,
                OldSd = x.OldSd,
                NewSd = x.NewSd,
                AccessMask = x.AccessMask
            }).ToList();
        }

        public long GetObjectAccessEventsCount(AccessEventsFilter filter)
        {
            ProceedIncludeFilter(filter);

            return _databaseManager.GetObjectAccessEventsCount(filter);
        }

        /// <summary>
        /// When at least one group is given, Users is replaced, not merged, with the combined
        /// member SIDs of those groups. If the groups have no members, a single literal SID is set,
        /// so the Users list is never left empty after expansion.
        /// </summary>
        private void ProceedIncludeFilter(EventFilterBase filter)
        {
            if (filter.IncludeMembers.Groups.Any())
            {
                filter.IncludeMembers.Users = GetGroupsSids(filter.IncludeMembers.Groups);

                if (!filter.IncludeMembers.Users.Any())
                {
                    filter.IncludeMembers.Users = new List<string> {"s-0-0-0"};
                }
            }
        }

        /// <summary>
        /// Returns merged user SIDs of several group
        /// </summary>
        private IEnumerable<string> GetGroupsSids(IEnumerable<string> groups)
        {
            // The set removes duplicates across groups, and lowercasing merges SIDs that differ
            // only in letter case: a user who is in two groups, or whose SID arrives once
            // upper-case and once lower-case, is added only once.
            var userSids = new HashSet<string>();

            // Each group is handled on its own thread-pool task. The HashSet is not thread-safe,
            // which is why each add below takes a lock on it.
            Parallel.ForEach(groups, x =>
            {
                IEnumerable<Interchange.AD.User> users;

                if (_groupToUsersCache.TryGetValue(x, out users))
                {
                    Logger.Trace("Group '{0}' found in cache", x);
                }
                else
                {
                    // The member list is materialized before it is cached, so later cache hits
                    // reuse the list and do not query again.
                    users = _groupsAndUsersReportsManager.GetUsersByGroupName(x).ToList();

                    _groupToUsersCache.AddOrUpdate(x, users);
                }

                users.ForEach(user =>
                {
                    lock (userSids)
                        userSids.Add(user.Sid.ToLower());
                });
            });

            return userSids.ToList();
        }
    }

    /// <summary>
    /// Groups is keyed by string to group, and Objects holds directory object trees in a concurrent
    /// dictionary that is exposed as IDictionary.
    /// </summary>
    public class GroupsCacheItem
    {
        public GroupsCacheItem()
        {
            Objects = new ConcurrentDictionary<string, AdObjectsTree>();
            Groups = new Dictionary<string, Interchange.AD.Group>();
        }

        public IDictionary<string, AdObjectsTree> Objects { get; set; }
        public Dictionary<string, Interchange.AD.Group> Groups { get; set; }
    }

    public class UsersCacheItem
    {
        public UsersCacheItem()
        {
            Users = new Dictionary<string, Interchange.AD.User>();
        }

        public Dictionary<string, Interchange.AD.User> Users { get; set; }
    }

    /// <summary>
    /// A tree node that holds one directory object as Root. The constructor starts Childs as an
    /// empty list, so it is not null unless it is reassigned.
    /// </summary>
    public class AdObjectsTree
    {
        public AdObjectsTree()
        {
            Childs = new List<AdObjectsTree>();
        }

        public Interchange.AD.AdObjectBase Root { get; set; }
        public ICollection<AdObjectsTree> Childs { get; set; }
    }
}
