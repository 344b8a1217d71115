/*
 * Answers name, IP, user, group, computer and domain lookups by putting a read-through cache in
 * front of a DNS manager and an AD manager. Each public method follows the same path: it checks
 * its own cache, and on a miss it calls the backing manager inside a try/catch that logs any
 * exception and carries on. It then stores whatever came back, success or not, and returns it, so
 * a failed lookup is answered from the cache until the entry expires. The caches are instance
 * fields, so all callers of one instance share results. DNS entries expire one minute after being
 * stored and group entries slide out after 30 seconds, while the other caches add entries without
 * an explicit policy.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Security.Principal;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.Principals;
using Lanletec.Core.Internal.AD;
using IAdManager = Lanletec.Core.Internal.AD.IAdManager;
using Group = Lanletec.Core.Interchange.AD.Group;
using User = Lanletec.Core.Interchange.AD.User;

namespace Lanletec.Core
{
    public class PrincipalsManager : IPrincipalsManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IAdManager _adManager;
        private readonly IDnsManager _dnsManager;
        private readonly MemoryCacheWrapper<string, Computer> _computersCache = new MemoryCacheWrapper<string, Computer>("ComputersCache");
        private readonly MemoryCacheWrapper<string, string> _hostToIpCache = new MemoryCacheWrapper<string, string>("HostToIpCache");
        private readonly MemoryCacheWrapper<string, string> _ipToHostCache = new MemoryCacheWrapper<string, string>("IpToHostCache");
        private readonly MemoryCacheWrapper<string, string> _domainNetbiosToDnsCache = new MemoryCacheWrapper<string, string>("DomainNetbiosToDns");
        private readonly MemoryCacheWrapper<string, User> _usersCacheByName = new MemoryCacheWrapper<string, User>("UsersCacheByName");
        /// <summary>
        /// Keyed by SecurityIdentifier and filled only by GetUserBySid, so a user found by name is
        /// not added here and the two user caches are filled independently.
        /// </summary>
        private readonly MemoryCacheWrapper<SecurityIdentifier, User> _usersCacheSid = new MemoryCacheWrapper<SecurityIdentifier, User>("UsersCacheBySid");
        /// <summary>
        /// With sliding expiration, a group filter that is read at least once every 30 seconds
        /// keeps its entry without limit.
        /// </summary>
        private readonly MemoryCacheWrapper<string, Group> _groupsCache = new MemoryCacheWrapper<string, Group>("GroupsCache") { CacheItemPolicy = new CacheItemPolicy { SlidingExpiration = TimeSpan.FromSeconds(30) } };

        public PrincipalsManager(IAdManager adManager, IDnsManager dnsManager)
        {
            _adManager = adManager;
            _dnsManager = dnsManager;
        }

        public string GetShortComputerNameByIp(string ip)
        {
            string computer = GetComputerNameByIp(ip);
            // A null name is returned as is, so GetShortComputerName is only called with a
            // resolved name.
            return computer == null ? computer : Common.Utils.GetShortComputerName(computer);
        }

        public string GetComputerNameByIp(string ip)
        {
            Logger.Trace("Trying to resolve computer by IP '{0}'", ip);
            string result;
            if (_ipToHostCache.TryGetValue(ip, out result))
                return result;

            try
            {
                // If DNS throws, result keeps the value left by the failed cache lookup, and that
                // value is cached and returned.
                result = _dnsManager.GetComputerNameByIp(ip);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Can't get computer name by IP '{0}'", ip);
            }

            // The absolute one-minute expiry means a changed reverse record is seen within about a
            // minute, however often the IP is queried.
            _ipToHostCache.AddOrUpdate(ip, result, new CacheItemPolicy { AbsoluteExpiration = DateTime.Now.AddMinutes(1) });
            Logger.Trace("IP '{0}' resolved to '{1}'", ip, result);
            return result;
        }

        public string GetComputerIpByName(string name)
        {
            Logger.Trace("Trying to resolve IP by computer name '{0}'", name);
            string result;
            if (_hostToIpCache.TryGetValue(name, out result))
                return result;

            try
            {
                IPAddress[] ips = _dnsManager.GetComputerIpByName(name);
                // An empty address array skips both assignments, so result keeps the value left by
                // the cache lookup.
                if (ips.Any())
                {
                    result = ips.First().ToString();
                    IPAddress ip = ips.FirstOrDefault(addr => addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                    if (ip != null)
                        result = ip.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Can't get computer IP by name '{0}'", name);
            }

            // Uses the same one-minute absolute expiry as the reverse lookup, so both directions
            // refresh at the same rate.
            _hostToIpCache.AddOrUpdate(name, result, new CacheItemPolicy { AbsoluteExpiration = DateTime.Now.AddMinutes(1) });
            Logger.Trace("Name '{0}' resolved to '{1}'", name, result);
            return result;
        }

        public User GetUserByName(string name)
        {
            Logger.Trace("Trying to resolve user '{0}'", name);
            User result;
            if (_usersCacheByName.TryGetValue(name, out result))
                return result;

            try
            {
                // AD failures are logged at Error level, while DNS failures above are logged only
                // at Debug.
                result = _adManager.GetUserByName(name);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't resolve '{0}'", name);
            }

            //adding null result to cache even like result so if GetUserByName was invoked again it will not request AD second time.
            _usersCacheByName.AddOrUpdate(name, result);
            Logger.Trace("Name '{0}' resolved to '{1}'", name, result);
            return result;
        }

        public User GetUserBySid(SecurityIdentifier sid)
        {
            Logger.Trace("Trying to resolve user '{0}'", sid.ToString());
            User result;
            if (_usersCacheSid.TryGetValue(sid, out result))
                return result;

            try
            {
                // The returned user is cached only under its SID, not under its name.
                result = _adManager.GetUserBySid(sid);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't resolve '{0}'", sid.ToString());
            }

            //adding null result to cache even like result so if GetUserBySid was invoked again it will not request AD second time.
            _usersCacheSid.AddOrUpdate(sid, result);
            Logger.Trace("Sid '{0}' resolved to '{1}'", sid, result);
            return result;
        }

        public Group GetGroupByFilter(string filter)
        {
            Logger.Trace("Trying to resolve group by '{0}' filter", filter);
            Group result;
            if (_groupsCache.TryGetValue(filter, out result))
                return result;

            try
            {
                // Only the first group the filter matches is kept. The raw filter string is the
                // key, so two different filters that match the same group get separate entries.
                result = _adManager.GetGroupsByFilter(filter).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't resolve '{0}'", filter);
            }

            _groupsCache.AddOrUpdate(filter, result);
            Logger.Trace("Filter '{0}' resolved to '{1}'", filter, result);
            return result;
        }

        public Computer GetComputerByName(string name)
        {
            Logger.Trace("Trying to resolve computer '{0}'", name);
            Computer result;
            if (_computersCache.TryGetValue(name, out result))
                return result;

            try
            {
                // AD is queried with the name exactly as given, so differently written forms of
                // one computer name take separate cache entries.
                result = _adManager.GetComputerByName(name);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't resolve '{0}'", name);
            }

            //adding null result to cache even like result so if GetComputerByName was invoked again it will not request AD second time.
            _computersCache.AddOrUpdate(name, result);
            Logger.Trace("Name '{0}' resolved to '{1}'", name, result);
            return result;
        }

        public string GetDnsDomainNameByNetbios(string name)
        {
            Logger.Trace("Trying to resolve netbios '{0}'", name);
            string result;
            if (_domainNetbiosToDnsCache.TryGetValue(name, out result))
                return result;

            try
            {
                // A NetBIOS name that resolves to nothing is cached as well, so the AD manager is
                // not asked again for it until the entry leaves the cache.
                result = _adManager.GetDnsDomainNameByNetbios(name);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't resolve '{0}'", name);
            }

            _domainNetbiosToDnsCache.AddOrUpdate(name, result);
            Logger.Trace("Netbios '{0}' resolved to '{1}'", name, result);
            return result;
        }
    }
}
