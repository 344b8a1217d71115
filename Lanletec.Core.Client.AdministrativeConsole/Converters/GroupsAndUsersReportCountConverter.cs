/*
 * Passes a report's Badge value through to the binding, and returns null when the value is not an
 * AdObjectsReport, including when it is null.
 */
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class GroupsAndUsersReportCountConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var report = value as AdObjectsReport;
            if (report == null)
            {
                // something strange happens
                return null;
            }
            return report.Badge;
        }
    }
}
