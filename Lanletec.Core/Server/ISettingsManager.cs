/*
 * Read-only contract for the collector list, common collector settings, and admin API port, name
 * and SecureString password.
 */
using System.Collections.Generic;
using System.Security;

namespace Lanletec.Core.Server
{
    public interface ISettingsManager
    {
        IList<ICollectorSettings> Collectors { get; }
        ICommonCollectorsSettings CommonCollectorsSettings { get; }
        int AdminApiPort { get; }
        string AdminName { get; }
        SecureString AdminPassword { get; }
    }
}
