/*
 * Returns the string "True" when a license should be highlighted, that is, when its state is not
 * OK, it is not permanent, or it is exceeded, and null otherwise. For example, a valid evaluation
 * license still yields "True".
 */
using Lanletec.Core.Interchange.License;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class InvalidLicenseColorStateConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var license = value as LicenseInfo;
            if (license == null)
                return null;

            return license.State != LicenseState.OK || license.Type != LicenseType.Permanent || license.Exceeded ? "True" : null;
        }
        #endregion
    }
}
