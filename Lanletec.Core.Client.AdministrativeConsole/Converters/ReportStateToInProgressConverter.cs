/*
 * Turns a report State into true only for InProgress. The value is unboxed directly, so null or
 * any non-State input throws.
 */
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class ReportStateToInProgressConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var state = (State)value;
            return state == State.InProgress;
        }
    }
}
