/*
 * Declares name-based lookups that return a user or computer record, plus the NetBIOS domain name.
 */
using Lanletec.Core.Interchange.Computers;
using Lanletec.Core.Interchange.Users;

namespace Lanletec.Core.Interchange.AD
{
    public interface IAdManager
    {
        string GetNetbiosDomainName();

        User GetUserByName(string name);

        Computer GetComputerByName(string name);
    }
}
