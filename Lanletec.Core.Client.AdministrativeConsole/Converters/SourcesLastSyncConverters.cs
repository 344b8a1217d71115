/*
 * Two converters each delegate to CollectorUtils.GetLastSync with their own fixed collector name.
 * A bound EventSource therefore shows the error, sync time or "disabled" text for that one
 * collector.
 */
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class AccessSourceLastSyncConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            return CollectorUtils.GetLastSync(value, "objectaccesscollector");
        }
    }

    public class LogonSourceLastSyncConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            return CollectorUtils.GetLastSync(value, "dclogonscollector");
        }
    }
}
