/*
 * Maps a bound value to a WPF Visibility for a label: Visible only when the value is a sequence of
 * AdObjectsReport with at least one item, and Collapsed for an empty sequence, null or any other
 * input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class AdGroupsLabelVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var reports = value as IEnumerable<AdObjectsReport>;
            if (reports == null)
            {
                // something strange happens
                return Visibility.Collapsed;
            }
            return reports.Any() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
