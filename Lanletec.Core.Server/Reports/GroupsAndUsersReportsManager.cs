/*
 * Keeps a fixed set of directory reports about groups and users, runs each one as a background
 * task and hands out copies of their latest state. Get returns deep clones and, while nothing has
 * been rebuilt yet, starts a rebuild of every report. Rebuild(id) goes through the license check
 * in RunReport, then a task runs the report's Action and a continuation stores the result or the
 * error on the shared report object under _syncRoot. Most report actions read a full list of
 * groups or users per SearchMethod from caches that expire after 15 seconds. The group reports
 * turn nested membership into AdObjectsTree graphs that Find walks while stopping at cycles, and
 * GetUsersByGroupName reuses that walk to list the users nested anywhere under one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Internal.AD;
using IAdManager = Lanletec.Core.Internal.AD.IAdManager;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Reports;
using Lanletec.Core.Interchange.Reports;
using ReportType = Lanletec.Core.Interchange.Reports.Type;

namespace Lanletec.Core.Server.Reports
{
    public class GroupsAndUsersReportsManager : IGroupsAndUsersReportsManager
    {
        /// <summary>
        /// Report Ids: Init assigns these to the reports it registers, and Rebuild(string) matches
        /// them exactly, so the string value, not the constant's name, is what identifies a report.
        /// </summary>
        public const string EmptyGroups = "EmptyGroups";
        public const string CircularNestingGroups = "CircularNestingGroups";
        public const string SimilarDirectMembershipGroups = "SimilarDirectMembershipGroups";
        public const string SimilarEffectiveMembershipGroups = "SimilarEffectiveMembershipGroups";
        public const string GroupsWithoutManagers = "GroupsWithoutManagers";
        public const string DisabledUsers = "DisabledUsers";
        public const string LockedOutUsers = "LockedOutUser";
        public const string UsersThaHaveNotLoggedWithinLastXDays = "UsersThaHaveNotLoggedWithinLastXDays";
        public const string GroupsNotChangedLastDays = "GroupsNotChangedLastDays";
        public const string UsersThatNotLogginLastDays = "UsersThatNotLogginLastDays";
        public const string UsersWhosePasswordLastDays = "UsersWhosePasswordLastDays";
        public const string UsersWhoPasswordsWillExpireInXDays = "UsersWhoPasswordsWillExpireInXDays";
        public const string UsersWithTokenBloatRisk = "UsersWithTokenBloatRisk";

        private readonly IAdManager _adManager;
        private readonly ILicenseManager _licenseManager;
        
        /// <summary>
        /// Guards the _reports list, _initialized and the state of every report object; Get,
        /// Rebuild and the completion handlers all take it.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// There is one lock per kind of object and SearchMethod, picked by GetGroupsSyncObject and
        /// GetUsersSyncObject, so reports asking for the same list wait for a single directory
        /// query while other sources load in parallel.
        /// </summary>
        private readonly object _syncDomainsGroups = new object();
        private readonly object _syncDcsGroups = new object();
        private readonly object _syncGcGroups = new object();
        private readonly object _syncDomainsUsers = new object();
        private readonly object _syncDcsUsers = new object();
        private readonly object _syncGcUsers = new object();

        /// <summary>
        /// Built once by Init; the wrappers and their Report instances live as long as the manager
        /// and are changed in place by each run.
        /// </summary>
        private List<GroupsAndUsersReportWrapper> _reports;
        /// <summary>
        /// False until the first Rebuild(string) call; while it is false, Get starts a full
        /// rebuild.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Full group lists keyed by search source; each item also carries the memoized member
        /// trees built by GetMembers.
        /// </summary>
        public MemoryCacheWrapper<SearchMethod, GroupsCacheItem> GroupsCache;

        /// <summary>
        /// Full user lists keyed by search source, filled by GetAllUsers.
        /// </summary>
        public MemoryCacheWrapper<SearchMethod, UsersCacheItem> UsersCache;

        /// <summary>
        /// Binds one report to the function that computes its content and to the task and token of
        /// its latest run.
        /// </summary>
        private class GroupsAndUsersReportWrapper
        {
            public AdObjectsReport Report { get; set; }

            /// <summary>
            /// Set when a run's task is created; used only to log how long the run took.
            /// </summary>
            public DateTime StarTime { get; set; }

            /// <summary>
            /// Returns a sequence of AdObjectBase for flat reports or of
            /// Category&lt;AdObjectBase&gt; for categorized ones; MarkReportReady casts it
            /// according to the report's Type.
            /// </summary>
            public Func<object> Action { get; set; }

            public Task<object> Task { get; set; }

            /// <summary>
            /// Replaced on every run; its token is passed to the task constructor.
            /// </summary>
            public CancellationTokenSource CancellationToken { get; set; }

        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reports are only registered here; nothing queries the directory until Get or Rebuild is
        /// called.
        /// </summary>
        public GroupsAndUsersReportsManager(IAdManager adManager, ILicenseManager licenseManager)
        {
            Logger.Debug("GroupsAndUsersReports manager created");
            _adManager = adManager;
            _licenseManager = licenseManager;
            GroupsCache = new MemoryCacheWrapper<SearchMethod, GroupsCacheItem>("groups and users");
            UsersCache = new MemoryCacheWrapper<SearchMethod, UsersCacheItem>("users");
            Init();
        }

        public IEnumerable<AdObjectsReport> Get()
        {
            lock (_syncRoot)
            {
                Logger.Debug("Trying to get all reports");

                // The returned objects are deep clones, so callers never see later changes made by
                // running tasks and cannot alter the stored reports.
                var reports = _reports.Select(x => x.Report).ToList().DeepClone();

                if (!_initialized)
                {
                    // The rebuild runs on a pool thread and blocks on _syncRoot until this method
                    // returns. Calls made before that rebuild gets the lock may each start one,
                    // and later starts skip reports that are already Running.
                    Task.Factory.StartNew(Rebuild);

                    // Only the copies are marked Running, so the caller sees the pending rebuild;
                    // the stored reports change once RunReport reaches them.
                    reports.ForEach(r => { r.State = State.Running; });
                }

                Logger.Debug("Got {0} reports", reports.Count());

                return reports;
            }
        }

        public IEnumerable<User> GetUsersByGroupName(string groupName)
        {
            var groups = GetAllGroups(SearchMethod.GC);
            // Searches the global catalog group list by name, ignoring case; when several groups
            // share the name, the first match wins.
            var group = groups.Groups.Select(v => v.Value).FirstOrDefault(x => x.Name.Equals(groupName, StringComparison.InvariantCultureIgnoreCase));

            if (group == null)
                throw new Exception($"Can't find group '{groupName}'");

            var tree = GetMembers(group, groups);

            // Every nested member that is not a known group is a User node. Find returns each such
            // DN once, even if several groups lead to it, and leaves out the group itself.
            var dns = Find(tree, x => x.Root is User);

            var result = new List<User>();

            dns.ForEach(x =>
            {
                // Nodes built from member values carry only a DN, so each user is loaded in full;
                // DNs the lookup does not resolve are dropped from the result.
                var user = _adManager.GetUserByDn(x, SearchMethod.GC);
                if (user != null)
                    result.Add(user);
            });

            return result;
        }

        /// <summary>
        /// Runs every report in turn; Rebuild(string) takes the same lock again on the same thread,
        /// which the reentrant lock statement allows.
        /// </summary>
        public void Rebuild()
        {
            lock (_syncRoot)
            {
                _reports.ForEach(x => Rebuild(x.Report.Id));
            }
        }

        /// <summary>
        /// Starts the report with this Id unless it is already running; an unknown id matches
        /// nothing. The call returns once the task has started, not when the report is finished.
        /// </summary>
        public void Rebuild(string id)
        {
            lock (_syncRoot)
            {
                _initialized = true;
                _reports.Where(x => x.Report.Id == id).ForEach(RunReport);
            }
        }

        /// <summary>
        /// Registers ten reports. The report class picks flat or categorized output, which must
        /// match what Action returns, and AttributeNames lists the extra attributes shown with each
        /// object.
        /// </summary>
        private void Init()
        {
            _reports = new List<GroupsAndUsersReportWrapper>
            {
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsFlatReport
                    {
                        Id = EmptyGroups, Name = "Groups with no members",
                        ObjectsType = ObjectsType.Group
                    },
                    Action = () => GetEmptyGroups()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsFlatReport
                    {
                        Id = CircularNestingGroups, Name = "Groups with circular nesting",
                        ObjectsType = ObjectsType.Group
                    },
                    Action = () => GetCircularNestingGroups()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsCategorizedReport
                    {
                        Id = SimilarDirectMembershipGroups, Name = "Groups with similar direct membership",
                        ObjectsType = ObjectsType.Group

                    },
                    Action = () => GetGroupsWithSimilarDirectMembership()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsCategorizedReport
                    {
                        Id = SimilarEffectiveMembershipGroups, Name = "Groups with similar effective membership",
                        ObjectsType = ObjectsType.Group
                    },
                    Action = () => GetGroupsWithSimilarEffectiveMembership()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsFlatReport
                    {
                        Id = GroupsWithoutManagers, Name = "Groups without managers",
                        ObjectsType = ObjectsType.Group
                    },
                    Action = () => GetGroupsWithoutManagers()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsFlatReport
                    {
                        Id = DisabledUsers, Name = "Disabled user accounts",
                        AttributeNames = new[] { "LastLogonTimeStamp" },
                        ObjectsType = ObjectsType.User
                    },
                    Action = () => GetDisabledUsers()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsFlatReport
                    {
                        Id = LockedOutUsers, Name = "Locked out user accounts",
                        AttributeNames = new[] { "BadPasswordTime", "BadPwdCount" }, 
                        ObjectsType = ObjectsType.User
                    },
                    Action = () => GetLockedOutUsers()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsFlatReport
                    {
                        Id = GroupsNotChangedLastDays,
                        Name = "Groups that have not been changed during the last 90 days",
                        AttributeNames = new[] {"WhenChanged"}, 
                        ObjectsType = ObjectsType.Group
                    },
                    Action = () => GetGroupsNotChangedLastDays()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsFlatReport
                    {
                        Id = UsersThatNotLogginLastDays,
                        Name = "Users that have not logged on during the last 30 days",
                        AttributeNames = new[] { "LastLogonTimeStamp" }, 
                        ObjectsType = ObjectsType.User
                    },
                    Action = () => GetUsersNotLoggedOnLastDays()
                },
                new GroupsAndUsersReportWrapper
                {
                    Report = new AdObjectsFlatReport
                    {
                        Id = UsersWhosePasswordLastDays,
                        Name = "Users with passwords not changed during the last 60 days",
                        ObjectsType = ObjectsType.User
                    },
                    Action = () => GetUsersWhosePasswordNowChangedLastDays()
                }
            };
        }

        private void RunReport(GroupsAndUsersReportWrapper wrapper)
        {
            // Runs under _syncRoot from Rebuild(string), so the Running check and the state change
            // cannot interleave with another start of the same report.
            var report = wrapper.Report;

            if (report.State == State.Running)
            {
                Logger.Warn("Report '{0}' already in progress", report.Name);
                return;
            }

            report.Reset();

            report.State = State.Running;

            // The license is read on every run, so a license that has been renewed or exceeded
            // takes effect at the next rebuild without restarting the manager.
            var licenseInfo = _licenseManager.Get("CysaNor Group Reporter");

            // An exceeded user count is checked before expiry, so a license in both conditions
            // shows the exceeded message; in either case the report ends Failed and no task is
            // started.
            if (licenseInfo.Exceeded)
            {
                report.ErrorMessage =
                    "You have exceeded the number of users allowed with this license. Please purchase additional licenses to remove this restriction.\n\nFor more information go to http://vendor.example/pricing";
                report.State = State.Failed;
                return;
            }

            if (licenseInfo.State == LicenseState.Expired)
            {
                report.ErrorMessage =
                    "The product license has expired and must be renewed.\n\nFor more information go to http://vendor.example/pricing";
                report.State = State.Failed;
                return;
            }

            RunReportTask(wrapper);
        }

        private void RunReportTask(GroupsAndUsersReportWrapper wrapper)
        {
            // A new source for each run is stored on the wrapper so that the running task's token
            // can be reached from there.
            var cts = wrapper.CancellationToken = new CancellationTokenSource();

            Task task;
            // Any Type other than Flat or Categorized throws ArgumentOutOfRangeException to the
            // caller of Rebuild before a task exists.
            switch (wrapper.Report.Type)
            {
                case ReportType.Flat:
                    task = CreateFlatReportTask(wrapper, cts);
                    break;
                case ReportType.Categorized:
                    task = CreateCategorizedReportTask(wrapper, cts);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The task is created unstarted, so its continuations and StarTime are in place before
            // the action can finish.
            task.Start();
        }

        private Task CreateFlatReportTask(GroupsAndUsersReportWrapper wrapper, CancellationTokenSource token)
        {
            // Success and failure are handled by separate continuations, and the one whose
            // condition does not match is cancelled; a task cancelled through the token runs
            // neither of them.
            var task = wrapper.Task = new Task<object>(wrapper.Action, token.Token);

            task.ContinueWith(x => MarkReportReady(wrapper, x.Result), TaskContinuationOptions.OnlyOnRanToCompletion);
            task.ContinueWith(x => MarkReportFailed(wrapper, x.Exception), TaskContinuationOptions.OnlyOnFaulted);

            wrapper.StarTime = DateTime.Now;

            return task;
        }

        private Task CreateCategorizedReportTask(GroupsAndUsersReportWrapper wrapper, CancellationTokenSource token)
        {
            // Built the same way as the flat task; the only difference lies in how MarkReportReady
            // later casts the result.
            var task = wrapper.Task = new Task<object>(wrapper.Action, token.Token);

            task.ContinueWith(x => MarkReportReady(wrapper, x.Result), TaskContinuationOptions.OnlyOnRanToCompletion);
            task.ContinueWith(x => MarkReportFailed(wrapper, x.Exception), TaskContinuationOptions.OnlyOnFaulted);

            wrapper.StarTime = DateTime.Now;

            return task;
        }

        private void MarkReportReady(GroupsAndUsersReportWrapper wrapper, object result)
        {
            // Runs on a continuation thread after the Action has returned; the Type decides which
            // overload stores the result.
            switch (wrapper.Report.Type)
            {
                case ReportType.Flat:
                    MarkReportReady(wrapper.Report as AdObjectsFlatReport,
                        result as IEnumerable<AdObjectBase>);
                    break;
                case ReportType.Categorized:
                    MarkReportReady(wrapper.Report as AdObjectsCategorizedReport,
                        result as IEnumerable<Category<AdObjectBase>>);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Logger.Debug("Report '{0}' finished successfully in {1}s", wrapper.Report.Id,
                (DateTime.Now - wrapper.StarTime).TotalSeconds);
        }

        private void MarkReportReady(AdObjectsFlatReport report, IEnumerable<AdObjectBase> items)
        {
            // Takes _syncRoot so that Get never clones a half-updated report; the items are copied
            // into a list so the stored report does not hold a lazy sequence.
            lock (_syncRoot)
            {
                report.Items = items.ToList();
                report.GenerateTime = DateTime.Now;
                report.ErrorMessage = null;
                report.State = State.Ready;
            }
        }

        private void MarkReportReady(AdObjectsCategorizedReport report, IEnumerable<Category<AdObjectBase>> categories)
        {
            lock (_syncRoot)
            {
                // Stores the categories as given; ConvertToCategoryList already returns a filled
                // list.
                report.Categories = categories;
                report.GenerateTime = DateTime.Now;
                report.ErrorMessage = null;
                report.State = State.Ready;
            }
        }
        
        private void MarkReportFailed(GroupsAndUsersReportWrapper wrapper, AggregateException exception)
        {
            lock (_syncRoot)
            {
                var report = wrapper.Report;

                // Logs the full exception, then keeps the combined messages from GetAllMessages as
                // the report's error text, with the state set to Failed.
                Logger.Error(exception, "Report '{0}' failed in {1}s", report.Id,
                    (DateTime.Now - wrapper.StarTime).TotalSeconds);

                report.Reset();
                report.ErrorMessage = exception.GetAllMessages();
                report.State = State.Failed;
            }
        }

        /// <summary>
        /// Returns the DNs of those descendants of root that match check, walking the tree depth
        /// first; root itself counts only when a cycle leads back to it.
        /// </summary>
        private HashSet<string> Find(AdObjectsTree root, Func<AdObjectsTree, bool> check)
        {
            return Find(root, new HashSet<string>(), check);
        }

        /// <summary>
        /// The processed set is shared by the whole walk, so each node's children are expanded only
        /// once even in cyclic or diamond-shaped graphs, which keeps the recursion finite.
        /// </summary>
        private HashSet<string> Find(AdObjectsTree root, HashSet<string> processed, Func<AdObjectsTree, bool> check)
        {

            // Returning an empty set here is what stops the recursion at a node that has been
            // visited before.
            if (processed.Contains(root.Root.DistinguishedName))
            {
                return new HashSet<string>();
            }

            processed.Add(root.Root.DistinguishedName);

            var result = new HashSet<string>();

            foreach (var child in root.Childs)
            {
                // A child is tested before its own subtree is walked, so a cycle is still seen.
                // With A containing B and B containing A, the walk from A marks A, tests B, walks
                // B, then tests A and adds it, and the nested call for A returns empty because A
                // is already processed.
                if (check(child))
                {
                    result.Add(child.Root.DistinguishedName);
                }

                var childSet = Find(child, processed, check);
                childSet.ForEach(x =>
                {
                    result.Add(x);
                });
            }

            return result;
        }

        private GroupsCacheItem GetAllGroups(SearchMethod type)
        {
            // Returns one source's group list from the cache or loads it; the per-source lock
            // makes concurrent callers wait for one load instead of querying in parallel.
            lock (GetGroupsSyncObject(type))
            {
                GroupsCacheItem result;

                if (GroupsCache.TryGetValue(type, out result))
                {
                    return result;
                }

                // Only the listed attributes are requested; the member values read here drive
                // every nesting walk.
                var groups = "Get all groups".LogElapsedTime(() => _adManager.GetGroupsByFilter("(&(objectCategory=group))", new[] {"member", "managedby", "whenChanged", "sidHistory"}, type));

                var dict = new Dictionary<string, Group>();

                // Groups are keyed by DN; when a DN repeats, the last group returned is kept.
                groups.ForEach(x =>
                {
                    dict[x.DistinguishedName] = x;
                });

                result = new GroupsCacheItem { Groups = dict };
  
                // With an absolute 15-second expiry, reports started together share one load and
                // its member trees, while a later run loads fresh data.
                GroupsCache.AddOrUpdate(type, result, new System.Runtime.Caching.CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTime.Now.AddSeconds(15)
                });

                return result;
            }
        }

        private object GetGroupsSyncObject(SearchMethod type)
        {
            // Maps a source to its own lock; any other SearchMethod value throws.
            switch (type)
            {
                case SearchMethod.GC:
                    return _syncGcGroups;
                case SearchMethod.Domains:
                    return _syncDomainsGroups;
                case SearchMethod.Dcs:
                    return _syncDcsGroups;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        private object GetUsersSyncObject(SearchMethod type)
        {
            switch (type)
            {
                case SearchMethod.GC:
                    return _syncGcUsers;
                case SearchMethod.Domains:
                    return _syncDomainsUsers;
                case SearchMethod.Dcs:
                    return _syncDcsUsers;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }       

        private UsersCacheItem GetAllUsers(SearchMethod type)
        {
            lock (GetUsersSyncObject(type))
            {
                UsersCacheItem result;

                if (UsersCache.TryGetValue(type, out result))
                {
                    return result;
                }

                // Follows the same load-or-cache pattern as GetAllGroups for person user objects,
                // with the logon, change and password-set attributes that the user reports read.
                var users = "Get all users".LogElapsedTime(() => _adManager.GetUsersByFilter("(&(objectCategory=person)(objectClass=user))", new[] { "LastLogonTimeStamp", "whenChanged", "pwdlastset" }, type));

                var dict = new Dictionary<string, User>();

                users.ForEach(x =>
                {
                    dict[x.DistinguishedName] = x;
                });

                result = new UsersCacheItem { Users = dict };

                UsersCache.AddOrUpdate(type, result, new System.Runtime.Caching.CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTime.Now.AddSeconds(15)
                });

                return result;
            }
        }

        /// <summary>
        /// Builds one group's member graph with a new in-progress map for each top-level call;
        /// finished trees are memoized on the cache item and reused by later calls.
        /// </summary>
        private AdObjectsTree GetMembers(Group group, GroupsCacheItem cache)
        {
            // Reports running at once share the cache item, and a tree on a nesting cycle is stored
            // before the trees it leads back to are finished, so one tree is built at a time.
            lock (cache)
            {
                return GetMembers(group, cache, new Dictionary<string, AdObjectsTree>());
            }
        }

        private AdObjectsTree GetMembers(Group rootGroup, GroupsCacheItem cache, IDictionary<string, AdObjectsTree> processing)
        {
            Logger.Trace("Checking members of '{0}'", rootGroup.DistinguishedName);

            // A memoized tree is returned first, then an unfinished one for a group still being
            // expanded; returning the unfinished tree closes a cycle by pointing back to the same
            // object instead of recursing forever.
            if (cache.Objects.ContainsKey(rootGroup.DistinguishedName))
            {
                return cache.Objects[rootGroup.DistinguishedName];
            }

            if (processing.ContainsKey(rootGroup.DistinguishedName))
            {
                return processing[rootGroup.DistinguishedName];
            }

            var result = new AdObjectsTree {Root = rootGroup};

            // The group is registered before its members are walked, so a member chain that leads
            // back here finds it.
            processing.Add(rootGroup.DistinguishedName, result);

            foreach (var member in rootGroup.Member)
            {
                Logger.Trace("Enumerating '{0}' member", member);

                if (cache.Objects.ContainsKey(member))
                {
                    result.Childs.Add(cache.Objects[member]);
                    continue;
                }

                Group group;
                cache.Groups.TryGetValue(member, out group);

                // Any member DN not found among the cached groups becomes a leaf User node
                // carrying only the DN.
                if (group == null)
                {
                    result.Childs.Add(new AdObjectsTree {Root = new User {DistinguishedName = member}});
                    Logger.Trace("Added {0} user to '{1}'", member, rootGroup.DistinguishedName);
                }
                else
                {
                    var child = GetMembers(group, cache, processing);
                    result.Childs.Add(child);
                    Logger.Trace("Added {0} group to '{1}'", child.Root.DistinguishedName, rootGroup.DistinguishedName);
                }
            }

            // Once all members are added, the tree moves from the in-progress map to the memo.
            // Example: with A containing B and B containing A, building A marks A as in progress
            // and builds B, whose member A resolves to A's unfinished tree; B is memoized, then A,
            // leaving A and B pointing at each other.
            processing.Remove(rootGroup.DistinguishedName);

            return cache.Objects[rootGroup.DistinguishedName] = result;
        }

        /// <summary>
        /// Keeps only the keys shared by two or more groups and numbers the remaining categories
        /// from 1 in dictionary enumeration order. With categories of 3, 1 and 2 groups, the single
        /// one is dropped and the others are named № 1 and № 2; the input dictionary itself loses
        /// the dropped entries.
        /// </summary>
        private IEnumerable<Category<AdObjectBase>> ConvertToCategoryList(Dictionary<string, Category<AdObjectBase>> dic)
        {
            var result = new List<Category<AdObjectBase>>();

            // The matches are copied to a list first, because entries cannot be removed from a
            // dictionary while it is being enumerated.
            dic.Where(x => x.Value.Items.Count <= 1).ToList().ForEach(x => dic.Remove(x.Key));

            for (int i = 0; i < dic.Count; i++)
            {
                var category = dic.ElementAt(i).Value;

                category.Name = "№ " + (i + 1);

                result.Add(category);
            }

            return result;
        }

        /// <summary>
        /// A group is flagged when its own DN shows up among its descendants, which is how Find
        /// reveals a path leading back to it.
        /// </summary>
        private IEnumerable<AdObjectBase> GetCircularNestingGroups()
        {
            Logger.Debug("Trying to get groups with circular nesting from AD");

            var result = new List<AdObjectBase>();

            var groups = GetAllGroups(SearchMethod.Domains);

            foreach (var pair in groups.Groups)
            {
                var group = pair.Value;

                // Trees are memoized, so groups already reached inside an earlier group's tree are
                // not rebuilt.
                var ad = GetMembers(group, groups);

                if (Find(ad, x => x.Root.DistinguishedName == group.DistinguishedName).Any())
                {
                    result.Add(group);
                }
            }

            return result;
        }

        /// <summary>
        /// Groups share a category when the sorted set of user DNs reachable through any depth of
        /// nesting is the same. A group whose members are only groups without user nodes gets the
        /// empty key, so such groups fall into one category.
        /// </summary>
        private IEnumerable<Category<AdObjectBase>> GetGroupsWithSimilarEffectiveMembership()
        {
            Logger.Debug("Trying to get groups with effective membership from AD");

            var cachedGroups = GetAllGroups(SearchMethod.Domains);

            var resultDic = new Dictionary<string, Category<AdObjectBase>>();

            foreach (var pair in cachedGroups.Groups)
            {
                var group = pair.Value;

                // Groups with no direct members are skipped, so they never share a category.
                if (!group.Member.Any()) continue;

                var ad = GetMembers(group, cachedGroups);
                var dns = Find(ad, x => x.Root is User);
                // Sorting makes the key independent of walk order, so two groups that reach the
                // same users through different nestings match.
                var key = string.Join(";", dns.OrderBy(x => x));

                Logger.Trace("'{0}' members '{1}'", group.Name, key);

                Category<AdObjectBase> categoryValue;
                if (resultDic.TryGetValue(key, out categoryValue))
                {
                    categoryValue.Items.Add(group);
                }
                else
                {
                    resultDic.Add(key, new Category<AdObjectBase> { Items = new List<AdObjectBase> { group } });
                }
            }

            return ConvertToCategoryList(resultDic);
        }

        private IEnumerable<Category<AdObjectBase>> GetGroupsWithSimilarDirectMembership()
        {
            // Groups share a category when their member values, joined with semicolons, are
            // identical. The values are joined in the order they were loaded, not sorted, and
            // nested members are not considered.
            Logger.Debug("Trying to get groups with similar membership from AD");

            var cachedGroups = GetAllGroups(SearchMethod.Domains);

            var resultDic = new Dictionary<string, Category<AdObjectBase>>();

            foreach (var pair in cachedGroups.Groups)
            {
                var group = pair.Value;

                if (!group.Member.Any()) continue;

                var key = string.Join(";", group.Member);

                Category<AdObjectBase> categoryValue;
                if (resultDic.TryGetValue(key, out categoryValue))
                {
                    categoryValue.Items.Add(group);
                }
                else
                {
                    resultDic.Add(key, new Category<AdObjectBase> {Items = new List<AdObjectBase> {group}});
                }
            }

            return ConvertToCategoryList(resultDic);
        }

        private IEnumerable<AdObjectBase> GetEmptyGroups()
        {
            Logger.Debug("Trying to get empty groups from AD");

            // Asks the global catalog directly for groups that have no member value, without using
            // the cached lists; no extra attributes are requested.
            return _adManager.GetGroupsByFilter("(&(objectCategory=group)(!(member=*)))", null, SearchMethod.GC);
        }

        private IEnumerable<AdObjectBase> GetGroupsWithoutManagers()
        {
            // A group counts as unmanaged when its ManagedBy value is null or empty, judged on the
            // Domains group list.
            Logger.Debug("Trying to get groups without managers");

            var result = new List<Group>();

            var cachedGroups = GetAllGroups(SearchMethod.Domains);

            foreach (var pair in cachedGroups.Groups)
            {
                var group = pair.Value;

                if (string.IsNullOrEmpty(group.ManagedBy))
                {
                    result.Add(group);
                }
            }

            return result;
        }

        private IEnumerable<AdObjectBase> GetDisabledUsers()
        {
            Logger.Debug("Trying to get disabled users managers");

            // Queried directly from the Domains source rather than the user cache;
            // LastLogonTimeStamp is requested because the report's AttributeNames names it.
            return _adManager.GetUsersByFilter("(&(objectCategory=person)(objectClass=user)(userAccountControl:1.2.840.113556.1.4.803:=2))", new[] { "LastLogonTimeStamp" }, SearchMethod.Domains);
        }

        private IEnumerable<AdObjectBase> GetLockedOutUsers()
        {
            Logger.Debug("Trying to get locked out users managers");

            // Which accounts count as locked out is decided entirely by GetLockedUsers.
            return _adManager.GetLockedUsers();
        }

        private IEnumerable<AdObjectBase> GetGroupsNotChangedLastDays()
        {
            // Uses the Dcs group list; a group qualifies when WhenChanged is at or before the
            // current UTC time minus 90 days, so a group changed exactly 90 days ago is included.
            Logger.Debug("Trying to get groups that have not been changed in last 90 days");

            var result = new List<Group>();

            var cachedGroups = GetAllGroups(SearchMethod.Dcs);

            foreach (var pair in cachedGroups.Groups)
            {
                var group = pair.Value;

                if (group.WhenChanged <= DateTime.UtcNow.Subtract(TimeSpan.FromDays(90)))
                {
                    result.Add(group);
                }
            }

            return result;
        }

        private IEnumerable<AdObjectBase> GetUsersNotLoggedOnLastDays()
        {
            // Applies the same at-or-before cutoff with a 30-day window on LastLogonTimeStamp,
            // using the Dcs user list.
            Logger.Debug("Trying to get users that have not logged on in last 30 days");
          
            var result = new List<User>();

            var cachedUsers = GetAllUsers(SearchMethod.Dcs);

            foreach (var pair in cachedUsers.Users)
            {
                var user = pair.Value;

                if (user.LastLogonTimeStamp <= DateTime.UtcNow.Subtract(TimeSpan.FromDays(30)))
                {
                    result.Add(user);
                }
            }

            return result;
        }

        private IEnumerable<AdObjectBase> GetUsersWhosePasswordNowChangedLastDays()
        {
            // Applies the same at-or-before cutoff with a 60-day window on PasswordLastChanged,
            // using the Domains user list.
            Logger.Debug("Trying to get users whose password was not changed in last 60 days");

            var result = new List<User>();

            var cachedUsers = GetAllUsers(SearchMethod.Domains);

            foreach (var pair in cachedUsers.Users)
            {
                var user = pair.Value;

                if (user.PasswordLastChanged <= DateTime.UtcNow.Subtract(TimeSpan.FromDays(60)))
                {
                    result.Add(user);
                }
            }

            return result;
        }
    }
}
