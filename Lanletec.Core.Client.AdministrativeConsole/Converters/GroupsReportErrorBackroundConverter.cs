/*
 * Picks a report's background brush: red when the value is an AdObjectsReport in the Error state,
 * otherwise the default color #005DFF. Any non-report value also gets the default, and a new
 * BrushConverter parses the color string on every call.
 */
using System.Windows.Media;
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class GroupsReportErrorBackroundConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var report =  value as AdObjectsReport;
            if (report != null && report.State == State.Error)
            {
                // error
                return new BrushConverter().ConvertFromString("Red") as SolidColorBrush;
            }
            // default
            return new BrushConverter().ConvertFromString("#005DFF") as SolidColorBrush;
        }
    }
}
