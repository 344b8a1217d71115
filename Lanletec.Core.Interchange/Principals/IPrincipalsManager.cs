/*
 * Lookups from an IP address, name, SID, filter string or netbios name to computer names and
 * addresses, domain names, or the User, Group and Computer records here. Unlike IDnsManager, its
 * address lookup returns one string.
 */
using System.Security.Principal;
using Lanletec.Core.Interchange.AD;

namespace Lanletec.Core.Interchange.Principals
{
    public interface IPrincipalsManager
    {
        string GetShortComputerNameByIp(string ip);

        string GetComputerNameByIp(string ip);

        string GetComputerIpByName(string name);

        User GetUserByName(string name);

        User GetUserBySid(SecurityIdentifier sid);

        Group GetGroupByFilter(string filter);

        Computer GetComputerByName(string name);

        string GetDnsDomainNameByNetbios(string netbios);
    }
}
