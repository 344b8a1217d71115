/*
 * Looks up users, groups and computers in the current Active Directory forest over LDAP, through
 * one of three connection sets: the global catalog of the forest root, the PDC of each domain, or
 * every discoverable domain controller. Each query takes the set for its search method from a
 * per-method cache. A set is built on first use by binding to each server in parallel and is kept
 * for an hour. The query then sends the same paged filter to every connection in the set in
 * parallel, gathers the entries and, for domain-controller searches, merges duplicates by SID.
 * Binding to a PDC also records that domain's NetBIOS name and lockout duration, which the name
 * lookup and the locked-user search rely on. Start schedules a periodic task and Stop cancels it,
 * while Invalidate rebuilds the cached Domain and Dc sets in place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Security.Principal;
using System.Threading.Tasks;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.AD;
using IAdManager = Lanletec.Core.Internal.AD.IAdManager;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Server;
using Domain = System.DirectoryServices.ActiveDirectory.Domain;

namespace Lanletec.Core
{
    public class AdManager : IAdManager, IControlAssembly, IInvalidate
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cached connection sets keyed by search method; each entry expires one hour after it is
        /// added and is then rebuilt by the next lookup for that method.
        /// </summary>
        private readonly MemoryCacheWrapper<SearchMethod, ConnectionsHolder> _connections;
        /// <summary>
        /// One lock object per method, so two callers needing the same uncached set build it only
        /// once, while different methods do not wait for each other. The dictionary holds exactly
        /// these three keys, so any other method value fails at the lookup in GetConnections.
        /// </summary>
        private readonly IDictionary<SearchMethod, object> _connectionLocks;
        /// <summary>
        /// The live connections the last refresh of each method replaced, disposed at the next.
        /// </summary>
        private readonly IDictionary<SearchMethod, ConcurrentBag<ConnectionContext>> _replacedConnections;
        private readonly InvalidateTask _invalidateTask;
        /// <summary>
        /// Keys are DNS domain names, read from each PDC's naming context; values are lower-case
        /// NetBIOS names. Entries are only ever added, never removed.
        /// </summary>
        private readonly IDictionary<string, string> _dnsToNetbios;
        /// <summary>
        /// Null when the single-argument constructor is used; connections then bind with an empty
        /// NetworkCredential.
        /// </summary>
        private readonly ISettingsManager _settingsManager;
        private readonly ITaskManager _taskManager;

        public AdManager(ITaskManager taskManager)
        {
            Logger.Debug("AD manager loaded");
            _invalidateTask = new InvalidateTask(this);
            _taskManager = taskManager;
            _dnsToNetbios = new ConcurrentDictionary<string, string>();
            _connections = new MemoryCacheWrapper<SearchMethod, ConnectionsHolder>("connections cache", null);
            _connectionLocks = new Dictionary<SearchMethod, object>
            {
                {SearchMethod.Gc, new object()},
                {SearchMethod.Domain, new object()},
                {SearchMethod.Dc, new object()},
            };
            _replacedConnections = new Dictionary<SearchMethod, ConcurrentBag<ConnectionContext>>();
        }

        public AdManager(ISettingsManager settingsManager, ITaskManager taskManager)
            : this(taskManager)
        {
            _settingsManager = settingsManager;
        }

        public void Start()
        {
            Logger.Trace("Starting AD manager");
            // The task runs every ten minutes; it was built with this instance in the constructor.
            _taskManager.RunPeriodicTask(_invalidateTask, TimeSpan.FromMinutes(10));
        }


        public void Stop()
        {
            Logger.Trace("Stopping AD manager");
            _taskManager.CancelTask(_invalidateTask);
        }


        public void Invalidate()
        {
            // The Gc set is left out, so it changes only when its one-hour cache entry expires.
            InvalidateConnections(SearchMethod.Domain);
            InvalidateConnections(SearchMethod.Dc);
        }

        private void InvalidateConnections(SearchMethod method)
        {
            Logger.Trace("Invalidating connections for '{0}'", method);
            ConnectionsHolder connections;
            // Only a set that is already cached is refreshed; an uncached method is built lazily
            // by the next GetConnections call instead.
            if (!_connections.TryGetValue(method, out connections))
            {
                Logger.Trace("No connections for '{0}' in cache", method);
                return;
            }
            // Built outside the method lock by binding to every server again, so lookups keep
            // using the current set meanwhile. If building throws, for example when no domain PDC
            // is reachable, the cached set and the replaced bag stay as they were.
            var newConnections = GetConnectionsHolder(method);

            Logger.Trace("Updating cache for '{0}'", method);
            // Swaps the lists inside the cached holder instead of replacing the cache entry, so
            // the one-hour expiry is not reset. The swap is not done under the method lock. The
            // connections replaced at the previous refresh are disposed now, so lookups still
            // running on the ones replaced here can finish.
            ConcurrentBag<ConnectionContext> replaced;
            if (_replacedConnections.TryGetValue(method, out replaced))
            {
                replaced.ForEach(x => x.Connection.Dispose());
            }
            _replacedConnections[method] = connections.LiveConnections;
            connections.LiveConnections = newConnections.LiveConnections;
            connections.BrokenConnections = newConnections.BrokenConnections;
        }

        public string GetDnsDomainNameByNetbios(string netbios)
        {
            // Matching is on lower-case values because GetNetbiosDomainName stores names lowered;
            // "CORP" and "corp" both match a stored "corp". A null argument throws here.
            netbios = netbios.ToLower();
            // A reverse lookup over the values; with no match, the default pair gives a null key.
            var domainName = _dnsToNetbios.FirstOrDefault(x => x.Value == netbios).Key;
            if (string.IsNullOrEmpty(domainName))
            {
                // Building the Domain set binds to each PDC, and each bind adds its domain to
                // _dnsToNetbios. If the Domain set is already cached nothing is rebuilt, so an
                // unknown name still yields null.
                GetConnections(SearchMethod.Domain);
            }
            return _dnsToNetbios.FirstOrDefault(x => x.Value == netbios).Key;
        }

        public IEnumerable<User> GetLockedUsers()
        {
            Logger.Trace("Trying to locked users");
            var attrs = new[] { "ObjectSID", "distinguishedName", "sAMAccountName", "userPrincipalName", "displayName", "badPasswordTime", "badPwdCount" };

            var result = new List<User>();
            // One query per domain PDC, each using the lockout duration read from that domain.
            Parallel.ForEach(GetConnections(SearchMethod.Domain), context =>
            {
                // The stored lockoutDuration is a negative tick count, so adding it moves the time
                // backwards. For example, with a 30-minute duration, only accounts locked within
                // the last 30 minutes match. The smallest value means locked until an administrator
                // unlocks the account, so then every lockout time matches.
                var lockoutTime = context.LockouDuration == TimeSpan.MinValue ? DateTime.FromFileTimeUtc(1) : DateTime.UtcNow.Add(context.LockouDuration);
                // In Active Directory a lockoutTime of 0 marks an account that is not locked, so
                // even the lower bound of 1 leaves those accounts out.
                var filter = string.Format("(&(objectCategory=person)(objectClass=user)(lockoutTime>={0}))", lockoutTime.ToFileTime());
                var entries = SendRequets(context, filter, attrs);
                foreach (var entry in entries)
                {
                    var user = Utils.ToUser(entry);
                    lock (result) result.Add(user);
                    Logger.Trace("Found object '{0}'", user);
                }
            });
            return result;
        }

        public User GetUserByName(string name, SearchMethod method = SearchMethod.Gc)
        {
            Logger.Trace("Trying to find user by name '{0}'", name);
            var escapedName = EscapeFilterValue(name);
            // Utils.IsUpn chooses the attribute: a UPN is matched against userPrincipalName,
            // anything else against sAMAccountName. The name is escaped so characters such as '*'
            // match literally instead of acting as wildcards.
            var filter = Common.Utils.IsUpn(name) ? "(&(objectCategory=person)(objectClass=user)(userPrincipalName=" + escapedName + "))" : "(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + escapedName + "))";
            var attrs = new[] { "ObjectSID", "distinguishedName", "sAMAccountName", "userPrincipalName", "displayName" };
            // The default Gc method searches the whole forest through one global catalog
            // connection; only Dc gets a merge action.
            var users = GetAdObjects(filter, attrs, method, entry => Utils.ToUser(entry), GetMergeAction<User>(method));
            // SingleOrDefault throws if more than one entry matches. With Dc searches, the same
            // user returned by several servers is merged into one entry first.
            return users.SingleOrDefault();
        }

        public User GetUserBySid(SecurityIdentifier sid, SearchMethod method)
        {
            Logger.Trace("Trying to find user by sid '{0}'", sid.ToString());
            // The SID is matched in its binary form, converted to an octet string for the filter,
            // so no text escaping is applied.
            var filter = "(&(objectCategory=person)(objectClass=user)(objectSID=" + Common.Utils.ToOctetString(sid.ToByteArray()) + "))";
            var attrs = new[] { "ObjectSID", "distinguishedName", "sAMAccountName", "userPrincipalName", "displayName" };
            var users = GetAdObjects(filter, attrs, method, entry => Utils.ToUser(entry), GetMergeAction<User>(method));
            return users.SingleOrDefault();
        }

        public Computer GetComputerByName(string name, SearchMethod method)
        {
            Logger.Trace("Trying to find computer '{0}'", name);
            var escapedName = EscapeFilterValue(name);
            // A dot marks a DNS host name, matched against dNSHostName; otherwise the name is
            // compared with cn. No merge action is passed, so a Dc search keeps one copy per
            // domain controller and FirstOrDefault takes whichever the parallel loop added first.
            var filter = name.Contains(".") ? "(&(ObjectCategory=computer)(dNSHostName=" + escapedName + "))" : "(&(ObjectCategory=computer)(cn=" + escapedName + "))";
            var attrs = new[] { "ObjectSID", "distinguishedName", "sAMAccountName", "dNSHostName", "userAccountControl" };
            var computers = GetAdObjects(filter, attrs, method, entry => Utils.ToComputer(entry));
            return computers.FirstOrDefault();
        }

        public User GetUserByDn(string dn, SearchMethod method)
        {
            Logger.Trace("Trying to find user by DN '{0}'", dn);
            var filter = "(&(objectCategory=person)(objectClass=user)(distinguishedName=" + EscapeFilterValue(dn) + "))";
            var attrs = new[] { "ObjectSID", "distinguishedName", "sAMAccountName", "userPrincipalName", "displayName" };
            var users = GetAdObjects(filter, attrs, method, entry => Utils.ToUser(entry), GetMergeAction<User>(method));
            return users.SingleOrDefault();
        }

        /// <summary>
        /// The filter is sent as given, without escaping, so callers must escape any values they
        /// place in it; the extra attributes are appended to the fixed list.
        /// </summary>
        public IEnumerable<User> GetUsersByFilter(string filter, string[] attrs, SearchMethod method = SearchMethod.Gc)
        {
            Logger.Trace("Trying to find users by filter '{0}'", filter);
            var resultAttrs = new List<string> { "ObjectSID", "distinguishedName", "sAMAccountName", "userPrincipalName", "displayName", "userAccountControl" };
            if (attrs != null)
            {
                resultAttrs.AddRange(attrs);
            }
            var mergeAction = GetMergeAction<User>(method);
            return GetAdObjects(filter, resultAttrs.ToArray(), method, entry => Utils.ToUser(entry), mergeAction);
        }

        public IEnumerable<Group> GetGroupsByFilter(string filter, string[] attrs, SearchMethod method)
        {
            Logger.Trace("Trying to find groups by filter '{0}'", filter);
            var resultAttrs = new List<string> { "objectsid", "distinguishedName", "sAMAccountName" };
            if (attrs != null)
            {
                resultAttrs.AddRange(attrs);
            }
            var mergeAction = GetMergeAction<Group>(method);
            return GetAdObjects(filter, resultAttrs.ToArray(), method, entry => Utils.ToGroup(entry), mergeAction);
        }

        /// <summary>
        /// Returns null for Gc and Domain, so GetAdObjects then adds every entry as it arrives.
        /// </summary>
        private Action<T, ICollection<T>> GetMergeAction<T>(SearchMethod method) where T : AdObjectBase
        {
            Action<T, ICollection<T>> action = null;
            if (method == SearchMethod.Dc)
            {
                action = (item, result) =>
                {
                    // Entries from different domain controllers count as the same object when
                    // their SIDs match; the first copy added is kept and only its timestamps are
                    // updated.
                    var foundItem = result.FirstOrDefault(x => x.Sid == item.Sid);
                    if (foundItem == null)
                    {
                        result.Add(item);
                        return;
                    }
                    // Example: copies changed at 10:00 on one DC and 10:05 on another leave the
                    // kept entry at 10:05, whichever arrived first. For users, LastLogonTimeStamp
                    // is raised the same way.
                    if (item.WhenChanged > foundItem.WhenChanged)
                    {
                        foundItem.WhenChanged = item.WhenChanged;
                    }
                    var itemUser = item as User;
                    var foundUser = foundItem as User;
                    if (foundUser != null && itemUser != null && itemUser.LastLogonTimeStamp > foundUser.LastLogonTimeStamp)
                    {
                        foundUser.LastLogonTimeStamp = itemUser.LastLogonTimeStamp;
                    }
                };
            }
            return action;
        }

        /// <summary>
        /// Runs the same filter on every live connection of the method at once. Each entry is
        /// converted outside the lock, then added or merged while holding the lock on the result
        /// list, which the merge action needs because it reads and changes that list. A failure on
        /// any connection surfaces from Parallel.ForEach as an AggregateException, and no partial
        /// result is returned.
        /// </summary>
        private IEnumerable<T> GetAdObjects<T>(string filter, string[] attrs, SearchMethod method, Func<SearchResultEntry, T> resultTransform, Action<T, ICollection<T>> mergeAction = null) where T : AdObjectBase
        {
            var result = new List<T>();
            Parallel.ForEach(GetConnections(method), context =>
            {
                var entries = SendRequets(context, filter, attrs);
                foreach (var entry in entries)
                {
                    var searchResult = resultTransform(entry);
                    Logger.Trace("Found object '{0}'", searchResult);
                    lock (result)
                    {
                        if (mergeAction != null)
                        {
                            mergeAction(searchResult, result);
                        }
                        else
                        {
                            result.Add(searchResult);
                        }
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Collects every page of results for one connection before returning.
        /// </summary>
        private IEnumerable<SearchResultEntry> SendRequets(ConnectionContext context, string filter, string[] attrs)
        {
            var results = new List<SearchResultEntry>();
            // Global catalog connections search with no base DN, since GetLdapConnection leaves
            // their naming context null; other connections search below their domain's default
            // naming context.
            var searchRequest = new SearchRequest(context.IsGc ? null : context.NamingContext.Default, filter, SearchScope.Subtree, attrs);
            // Pages hold at most 1000 entries; the cookie from each response is copied back so the
            // next request asks for the following page.
            var pageResultRequestControl = new PageResultRequestControl(1000);
            searchRequest.Controls.Add(pageResultRequestControl);
            // DomainScope asks the server not to return referrals to other domains.
            var searchOptionsControl = new SearchOptionsControl(SearchOption.DomainScope);
            searchRequest.Controls.Add(searchOptionsControl);
            do
            {
                var searchResponse = context.Connection.SendRequest(searchRequest) as SearchResponse;
                if (searchResponse == null || searchResponse.Entries == null)
                {
                    break;
                }
                Logger.Debug("Found '{0}' results", searchResponse.Entries.Count);
                results.AddRange(searchResponse.Entries.Cast<SearchResultEntry>());
                foreach (DirectoryControl control in searchResponse.Controls)
                {
                    var pageResultResponseControl = control as PageResultResponseControl;
                    if (pageResultResponseControl != null)
                    {
                        pageResultRequestControl.Cookie = pageResultResponseControl.Cookie;
                        break;
                    }
                }
            }
            while (pageResultRequestControl.Cookie.Length != 0);

            return results;
        }

        /// <summary>
        /// Called only for Domain connections, from GetLdapConnection, which catches the exceptions
        /// thrown here.
        /// </summary>
        private TimeSpan GetLockoutDuration(LdapConnection connection)
        {
            var namingContext = GetNamingContext(connection);

            var lockoutDurationAttrs = new[] { "lockoutDuration" };
            var req = new SearchRequest(namingContext.Default, "(objectClass=domainDNS)", SearchScope.Subtree, lockoutDurationAttrs);
            var resp = connection.SendRequest(req) as SearchResponse;

            if (resp == null || resp.Entries == null || resp.Entries.Count == 0)
            {
                throw new Exception(string.Format("Can't find lockoutDuration in '{0}'", namingContext.Default));
            }
            // The attribute counts 100-nanosecond intervals, the same unit as TimeSpan ticks, so
            // -18000000000 becomes -30 minutes, and a stored Int64.MinValue becomes
            // TimeSpan.MinValue, the case GetLockedUsers checks for.
            return TimeSpan.FromTicks(Convert.ToInt64(resp.Entries[0].Attributes["lockoutDuration"][0]));
        }

        private string GetNetbiosDomainName(LdapConnection connection)
        {
            var namingContext = GetNamingContext(connection);
            var cnName = namingContext.Default;
            var netbiosDomainNameAttrs = new[] { "nETBIOSName" };
            // Searches the partition entries under cn=Partitions of the configuration naming
            // context for the one whose nCName is this domain's default naming context, and reads
            // its nETBIOSName.
            var req = new SearchRequest("cn=Partitions," + namingContext.Configuration, "(nCName=" + cnName + ")", SearchScope.Subtree, netbiosDomainNameAttrs);
            var resp = connection.SendRequest(req) as SearchResponse;
            if (resp == null || resp.Entries == null || resp.Entries.Count == 0)
            {
                throw new Exception(string.Format("Can't resolve NetBIOS domain name for '{0}'", cnName));
            }
            // Lowered here so that GetDnsDomainNameByNetbios can compare lower-case values.
            return resp.Entries[0].Attributes["nETBIOSName"][0].ToString().ToLower();
        }

        private ConnectionsHolder GetConnections(IEnumerable<string> servers, int port, SearchMethod method)
        {
            var holder = new ConnectionsHolder();
            // Servers are bound in parallel; a failure on one is logged and recorded in
            // BrokenConnections instead of thrown, so the other servers still connect.
            Parallel.ForEach(servers, server =>
            {
                try
                {
                    var connectionContext = GetLdapConnection(server, port, method);
                    Logger.Debug("Adding connection to server '{0}' to cache", server);
                    lock (holder) holder.LiveConnections.Add(connectionContext);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error during establish connection to server '{0}'\n", server);
                    lock (holder) holder.BrokenConnections.Add(new BrokenConnectionContext(server, port, ex));
                }
            });
            return holder;
        }

        private IEnumerable<ConnectionContext> GetConnections(SearchMethod method)
        {
            // Holding the method's lock while building means a second caller waits and then finds
            // the new set in the cache.
            lock (_connectionLocks[method])
            {
                ConnectionsHolder connections;
                if (_connections.TryGetValue(method, out connections))
                {
                    Logger.Trace("Connections for '{0}' found in cache", method);
                }
                else
                {
                    // If building throws, nothing is cached and the exception reaches the caller;
                    // the next call tries again.
                    connections = GetConnectionsHolder(method);
                    // Absolute expiry: the entry is dropped one hour after it was added, however
                    // often it is read.
                    _connections.AddOrUpdate(method, connections, new CacheItemPolicy { AbsoluteExpiration = DateTime.Now.AddHours(1) });
                }
                // Returns a copy of the live connections, so a swap by InvalidateConnections does
                // not change the list a query is iterating.
                return GetLiveConnections(connections);
            }
        }

        private ConnectionsHolder GetConnectionsHolder(SearchMethod method)
        {
            switch (method)
            {
                case SearchMethod.Gc:
                    return GetConnectionToGc();
                case SearchMethod.Domain:
                    return GetConnectionsToDomains();
                case SearchMethod.Dc:
                    return GetConnectionsToDcs();
                default:
                    throw new ArgumentOutOfRangeException("method", method, null);
            }
        }

        private ConnectionsHolder GetConnectionsToDomains()
        {
            Logger.Trace("Trying to create connections cache for all domains");

            var domains = Forest.GetCurrentForest().Domains.Cast<Domain>().ToList();
            var servers = new List<string>();
            foreach (var domain in domains)
            {
                try
                {
                    Logger.Trace("Trying to get PDC role for '{0}'", domain.Name);
                    // One connection per domain, to its PDC role owner; a domain whose PDC cannot
                    // be found is logged and skipped.
                    servers.Add(domain.PdcRoleOwner.Name);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Can't get PDC role for '{0}'\n", domain.Name);
                }
            }
            // Throws only when no domain yields a PDC; binding can still fail per server
            // afterwards.
            if (!servers.Any())
            {
                throw new Exception("Can't find accessible domain");
            }
            // 389 is the plain LDAP port, which ConnectionContext marks as IsDc.
            const int port = 389;
            return GetConnections(servers, port, SearchMethod.Domain);
        }

        private ConnectionsHolder GetConnectionToGc()
        {
            Logger.Trace("Trying to create connections cache for GC");
            // A single connection to the forest root domain's DNS name on 3268, the global catalog
            // port, so one search spans all domains of the forest.
            var server = Forest.GetCurrentForest().RootDomain.Name;
            const int port = 3268;
            return GetConnections(new List<string> { server }, port, SearchMethod.Gc);
        }

        private ConnectionsHolder GetConnectionsToDcs()
        {
            Logger.Trace("Trying to create connections cache for all dcs");
            var domains = Forest.GetCurrentForest().Domains.Cast<Domain>().ToList();
            var servers = new List<string>();
            foreach (var domain in domains)
            {
                // Every discoverable domain controller of every domain; an exception from
                // discovery in one domain aborts the whole build. With no controllers found, the
                // holder is empty and Dc queries return nothing.
                servers.AddRange(domain.FindAllDiscoverableDomainControllers().Cast<DomainController>().Select(x => x.Name));
            }
            const int port = 389;
            return GetConnections(servers, port, SearchMethod.Dc);
        }

        private IEnumerable<ConnectionContext> GetLiveConnections(ConnectionsHolder holder)
        {
            // Some live connections are enough: broken ones are then ignored and queries run on
            // the rest.
            if (holder.LiveConnections.Any())
            {
                return new List<ConnectionContext>(holder.LiveConnections);
            }
            if (holder.BrokenConnections.Any())
            {
                Logger.Error("No live connections found");
                // Every server failed, so all their errors are thrown together.
                throw new AggregateException(holder.BrokenConnections.Select(x => x.Error));
            }
            return new List<ConnectionContext>();
        }

        private NamingContext GetNamingContext(LdapConnection connection)
        {
            Logger.Debug("Trying to get naming context for domain '{0}'", connection.SessionOptions.DomainName);
            var namingContextAttrs = new[] { "defaultNamingContext", "configurationNamingContext" };
            // Reads the RootDSE, the entry with an empty DN, with base scope; it lists the default
            // and configuration naming contexts.
            var req = new SearchRequest(string.Empty, "(objectClass=*)", SearchScope.Base, namingContextAttrs);
            var resp = (SearchResponse)connection.SendRequest(req);
            if (resp != null && resp.Entries.Count > 0)
            {
                var context = new NamingContext(resp.Entries[0].Attributes["defaultNamingContext"][0].ToString(), resp.Entries[0].Attributes["configurationNamingContext"][0].ToString());
                Logger.Debug("Naming context for domain '{0}' resolved to '{1}'", connection.SessionOptions.DomainName, context);
                return context;
            }
            throw new Exception("Can't resolve Default Naming Context ");
        }

        private ConnectionContext GetLdapConnection(string server, int port, SearchMethod method)
        {
            Logger.Debug("Trying to create connection to '{0}:{1}'", server, port);
            // With no settings manager or no admin name an empty NetworkCredential is used;
            // otherwise the admin name is split into account and domain by GetAccountName and
            // GetAccountDomain.
            var credential = _settingsManager == null || string.IsNullOrEmpty(_settingsManager.AdminName)
                                 ? new NetworkCredential()
                                 : new NetworkCredential(
                                       _settingsManager.AdminName.GetAccountName(),
                                       _settingsManager.AdminPassword,
                                       _settingsManager.AdminName.GetAccountDomain());
            var id = new LdapDirectoryIdentifier(server, port, false, false);
            // Each request on this connection may run up to five minutes before timing out.
            var connection = new LdapConnection(id, credential, AuthType.Negotiate) { Timeout = TimeSpan.FromMinutes(5) };
            connection.SessionOptions.ProtocolVersion = 3;

            Logger.Debug("Trying to bind to '{0}'", server);
            // Bind errors propagate, so the caller records this server as broken.
            connection.Bind(credential);
            Logger.Debug("Bind successfully to '{0}'", server);
            NamingContext namingContext = null;
            // One hour is the fallback whenever the real value cannot be read, including for all
            // non-Domain connections. It is negative, like the value read from the directory.
            var lockoutDuration = TimeSpan.FromHours(-1);
            // Gc connections keep a null naming context, which SendRequets does not read for them.
            if (method != SearchMethod.Gc)
            {
                namingContext = GetNamingContext(connection);
            }
            if (method == SearchMethod.Domain)
            {
                // The dictionary key is derived from the default naming context by
                // Common.Utils.GetDomainFromDn.
                var domainName = Common.Utils.GetDomainFromDn(namingContext.Default);
                if (!_dnsToNetbios.ContainsKey(domainName))
                {
                    // An error here is not caught, so failing to read the NetBIOS name makes this
                    // server a broken connection, while a failure reading the lockout duration
                    // below only keeps the fallback.
                    _dnsToNetbios[domainName] = GetNetbiosDomainName(connection);
                }
                try
                {
                    lockoutDuration = GetLockoutDuration(connection);
                    Logger.Debug("Got Lockout duration '{0}' from '{1}'", lockoutDuration, server);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            return new ConnectionContext(connection, port, namingContext, lockoutDuration);
        }

        /// <summary>
        /// Turns the characters that have a special meaning in LDAP filter values into hex escapes.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Backslash is replaced first, so the backslashes added by the later replacements are
            // not escaped again; for example "(a*)" becomes "\28a\2a\29".
            return value
                .Replace("\\", "\\5c")
                .Replace("*", "\\2a")
                .Replace("(", "\\28")
                .Replace(")", "\\29")
                .Replace("\0", "\\00");
        }
    }
}
