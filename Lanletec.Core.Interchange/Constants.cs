/*
 * Shared string constants: product naming, a placeholder for missing values, a timestamp format,
 * event collector names and keys for stored settings.
 */
namespace Lanletec.Core.Interchange
{
    public class Constants
    {
        public const string Manufacturer = @"CysaNor";
        public const string ManufacturerFull = @"CysaNor Inc.";
        public const string ProductName = @"Group Reporter";

        public const string LanletecUsersGroupName = @"CysaNor Users";
        
        public const string Na = "N/A";

        /// <summary>
        /// Four-digit year, 24-hour clock and milliseconds, with fields ordered from largest to
        /// smallest, so fixed-width strings sort in time order.
        /// </summary>
        public const string DateFormat = @"yyyy-MM-dd HH:mm:ss.fff";

        // Event Collectors
        public const string DcLogonsCollectorName = @"dclogonscollector";
        /// <summary>
        /// Both collector names are lower case, the form EventCollectorDescription gives names
        /// passed to its constructor.
        /// </summary>
        public const string ObjectAccessCollectorName = @"objectaccesscollector";   

        // Pages
        public const string PricingPage = @"http://vendor-site.example/pricing";

        // Settings
        public const string TrackOnlyConfiguredFileSystemPathsKey = @"TrackOnlyConfiguredFileSystemPaths";
        public const string UseDiagnosticLoggingKey = @"UseDiagnosticLoggingKey";
        public const string DbVersionKey = @"DbVersion";
    }
}
