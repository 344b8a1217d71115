/*
 * Resolves host names and IP addresses in both directions, each call doing one blocking
 * Dns.GetHostEntry lookup.
 */
using System.Net;

using Lanletec.Core.Interchange;

namespace Lanletec.Core
{
    public class DnsManager : IDnsManager
    {
        public string GetComputerNameByIp(string ip)
        {
            // An IP string makes GetHostEntry do a reverse lookup.
            return Dns.GetHostEntry(ip).HostName;
        }

        public IPAddress[] GetComputerIpByName(string name)
        {
            return Dns.GetHostEntry(name).AddressList;
        }
    }
}
