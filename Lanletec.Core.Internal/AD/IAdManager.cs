/*
 * Looks up directory objects: maps a NetBIOS domain name to its DNS name and finds users, groups
 * and computers by name, SID, dn or filter string. Each of these lookups is scoped by a
 * SearchMethod that defaults to Gc, except GetLockedUsers, which takes no scope. Implementations
 * also provide Start, Stop and Invalidate.
 */
using System.Collections.Generic;
using System.Security.Principal;
using Lanletec.Core.Interchange.AD;

namespace Lanletec.Core.Internal.AD
{
    #region Usings

    #endregion

    public interface IAdManager : IControlAssembly, IInvalidate
    {
        string GetDnsDomainNameByNetbios(string netbios);
        User GetUserByName(string name, SearchMethod method = SearchMethod.Gc);
        User GetUserBySid(SecurityIdentifier sid, SearchMethod method = SearchMethod.Gc);
        User GetUserByDn(string dn, SearchMethod method = SearchMethod.Gc);
        IEnumerable<User> GetUsersByFilter(string filter, string[] attrs = null, SearchMethod method = SearchMethod.Gc);
        IEnumerable<Group> GetGroupsByFilter(string filter, string[] attrs = null, SearchMethod method = SearchMethod.Gc);
        Computer GetComputerByName(string name, SearchMethod method = SearchMethod.Gc);
        IEnumerable<User> GetLockedUsers();
    }

    public enum SearchMethod
    {
        Gc,
        AllDomains,
        AllDcs,
        // Names the callers use for the same methods.
        GC = Gc,
        /// <summary>
        /// Each alias has the same value as its target, so a switch can't list both an alias and
        /// its target as cases without a duplicate case label.
        /// </summary>
        Domain = AllDomains,
        Domains = AllDomains,
        Dc = AllDcs,
        Dcs = AllDcs
    }
}
