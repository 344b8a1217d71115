/*
 * License row; the Licenses table keeps Product unique.
 */
namespace Lanletec.Core.Server.Database.Persistent
{
    public class LicenseInfo
    {
        public long Id { get; set; }
        public string Product { get; set; }
        public string Data { get; set; }
    }
}
