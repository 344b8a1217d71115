using System.Security.Principal;

namespace Lanletec.Core.Common
{
    public static class PrivilegesHelper
    {
        /// <summary>
        /// Whether the console runs with administrative rights, which audit settings need.
        /// </summary>
        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
