/*
 * Shows a license number, substituting "-" when it is null or empty; a value that is not
 * LicenseInfo yields null, so the binding shows nothing.
 */
using Lanletec.Core.Interchange.License;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class LicenseNumberConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var license = value as LicenseInfo;
            if (license == null)
                return null;

            return string.IsNullOrEmpty(license.Number) ? "-" : license.Number;
        }
        #endregion
    }
}
