/*
 * Produces a report's time column text. A report in the Error state gets a short status label; any
 * other report shows its GenerateTime converted to local time by TimeConverter. Two known license
 * error messages are matched by substring and mapped to license labels, while any other error, or
 * an empty message, shows as "ERROR".
 */
using System;
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class GroupsReportErrorTimeConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var report = value as AdObjectsReport;
            if (report == null)
            {
                return null;
            }
            if (report.State == State.Error)
            {
                if (!String.IsNullOrEmpty(report.ErrorMessage))
                {
                    if (report.ErrorMessage.Contains("You have exceeded the number of users allowed with this license. Please purchase additional licenses to remove this restriction.\n\nFor more information go to http://vendor.example/pricing"))
                    {
                        return "LICENSE EXCEEDED";
                    }
                    if (report.ErrorMessage.Contains("The product license has expired and must be renewed.\n\nFor more information go to http://vendor.example/pricing"))
                    {
                        return "LICENSE EXPIRED";
                    }
                }
                return "ERROR";
            }
            // TimeConverter returns null for an unset GenerateTime, so a report that was never
            // generated shows nothing.
            return new TimeConverter().Convert(report.GenerateTime);
        }
    }

    public class TimeConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            // The unboxing cast throws for null or for any non-DateTime input.
            var date = (DateTime) value;
            if (date == default(DateTime))
            {
                return null;
            }
            return date.ToLocalTime();
        }
    }
}
