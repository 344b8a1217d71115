/*
 * Reads one attribute from the DirectoryEntry behind a Principal and casts it to T; a missing
 * entry or attribute yields default(T).
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace Lanletec.Core
{
    public static class ManagementExtensions
    {
        public static T GetProperty<T>(this Principal principal, string property)
        {
            var de = principal.GetUnderlyingObject() as DirectoryEntry;
            return de != null && de.Properties.Contains(property) ? (T)de.Properties[property].Value : default(T);
        }
    }
}
