/*
 * Two converters filter a sequence of AdObjectsReport by ObjectsType: one keeps Users reports and
 * the other Groups reports. Both return null for input that is not such a sequence. The lazy Where
 * query they return is re-evaluated each time the binding enumerates it.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class AdReportsToUsersReportsConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var enumerable = value as IEnumerable<AdObjectsReport>;
            if (enumerable == null)
            {
                return null;
            }
            return enumerable.Where(x => x.ObjectsType == ObjectsType.Users);
        }
    }

    public class AdReportsToGroupsReportsConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var enumerable = value as IEnumerable<AdObjectsReport>;
            if (enumerable == null)
            {
                return null;
            }
            return enumerable.Where(x => x.ObjectsType == ObjectsType.Groups);
        }
    }
}
