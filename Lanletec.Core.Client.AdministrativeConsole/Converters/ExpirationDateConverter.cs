/*
 * Shows a LicenseInfo expiration as text in the current culture, or "-" when there is no license
 * or no expiration date set.
 */
using System;
using System.Globalization;
using Lanletec.Core.Interchange.License;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class ExpirationDateConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var license = value as LicenseInfo;
            if (license == null)
                return null;

            // default(DateTime) is DateTime.MinValue, treated here as an unset date.
            if (license.State == LicenseState.NoLicense || license.Expiration == default(DateTime))
                return "-";

            return license.Expiration.ToString(CultureInfo.CurrentCulture);
        }
        #endregion
    }
}
