/*
 * Passes the license's AvailableUsers and QuantityUsers to Utils.FormatAvailableQuantity, with the
 * available count first. A value that is not LicenseInfo yields null.
 */
using Lanletec.Core.Interchange.License;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class QuantityUsersConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var license = value as LicenseInfo;
            if (license == null)
                return null;

            return Utils.FormatAvailableQuantity(license.AvailableUsers, license.QuantityUsers);
        }
        #endregion
    }
}
