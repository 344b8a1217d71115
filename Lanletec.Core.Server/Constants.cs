/*
 * Shared values for license handling: the public key used for every signature check, the product
 * names that licenses and trial terms are matched by, the quantities granted to a trial, and the
 * keys read from a license's quantity table.
 */
namespace Lanletec.Core.Server
{
    public class Constants
    {
        public const string PublicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABA3RWsO8LZqYUkjVdpLjCZggK/JOfePT/oWW6/dMLhsD2ktDegJuh8zfT9kztACfxOjC4bvihpCwlAFwqC2fzFc=";

        public const string LogonReporterProductName = "CysaNor Logon Reporter";
        public const string FileSystemAuditorProductName = "CysaNor File System Auditor";
        public const string GroupsReporterProductName = "CysaNor Group Reporter";

        /// <summary>
        /// Limits placed on a trial when no stored license matches a product; only the counts for
        /// that product's own resource are set on the trial.
        /// </summary>
        public const int TrialDomainControllersCount = 1;
        public const int TrialWorkstationsCount = 1;
        public const int TrialFileServersCount = 1;
        public const int TrialUsersCount = 1000000;

        /// <summary>
        /// Keys that Utils.ToLicenseInfo looks up in a loaded license's Quantity collection; the
        /// stored license must use these exact strings.
        /// </summary>
        public const string QuantityDomanControllersKey = "DomainControllers";
        public const string QuantityWorkstationsKey = "Workstations";
        public const string QuantityFileServersKey = "FileServers";
        public const string QuantityUsersKey = "Users";
    }
}
