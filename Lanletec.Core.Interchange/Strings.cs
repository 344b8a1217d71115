/*
 * User-facing message texts for license limits and expiry. The long forms add a pricing pointer
 * after a blank line made by two newline characters. The short forms are a single sentence.
 */
namespace Lanletec.Core.Interchange
{
    public class Strings
    {
        public const string LicenseComputersExceedMessage =
            "You have exceeded the number of monitored computers allowed with this license. Please purchase additional licenses to remove this restriction.\n\n" +
            "For more information go to http://vendor-site.example/pricing";

        /// <summary>
        /// Short form of the computers message, without the purchase advice.
        /// </summary>
        public const string LicenseComputersExceedShortMessage = "You have exceeded the number of monitored computers allowed with this license.";

        /// <summary>
        /// Variant of the computers message for a trial license, pointing to a commercial license
        /// instead.
        /// </summary>
        public const string LicenseComputersExceedTrialMessage =
            "You have exceeded the number of monitored computers allowed with a trial license. Please purchase a commercial license to remove this restriction.\n\n" +
            "For more information go to http://vendor-site.example/pricing";

        /// <summary>
        /// Users counterpart of the computers message; no short form is defined here.
        /// </summary>
        public const string LicenseUsersExceedMessage =
            "You have exceeded the number of users allowed with this license. Please purchase additional licenses to remove this restriction.\n\n" +
            "For more information go to http://vendor-site.example/pricing";

        public const string LicenseExpiredShortMessage = "The product license has expired and must be renewed.";

        public const string LicenseExpiredMessage =
            "The product license has expired and must be renewed.\n\n" +
            "For more information go to http://vendor-site.example/pricing";
    }
}
