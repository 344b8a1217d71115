/*
 * Declares name lookup by IP, and address lookup by name returning an IPAddress array.
 */
using System.Net;

namespace Lanletec.Core.Interchange
{
    public interface IDnsManager
    {
        string GetComputerNameByIp(string ip);

        IPAddress[] GetComputerIpByName(string name);
    }
}
