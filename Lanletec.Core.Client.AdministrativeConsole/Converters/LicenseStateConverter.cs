/*
 * Maps a LicenseInfo to its status text with a fixed precedence: Exceeded first, then the
 * NoLicense and Expired states, then the license type. For example, an expired license that is
 * also exceeded shows "Exceeded".
 */
using System;
using Lanletec.Core.Interchange.License;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class LicenseStateConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var license = value as LicenseInfo;
            if (license == null)
                return null;

            if (license.Exceeded)
                return "Exceeded";

            switch (license.State)
            {
                case LicenseState.NoLicense:
                    // For NoLicense, the license's own Error text is shown in place of a fixed
                    // label.
                    return license.Error;
                case LicenseState.Expired:
                    return "Expired";
            }

            switch (license.Type)
            {
                case LicenseType.Evaluation:
                    return "Trial";
                case LicenseType.Permanent:
                    return "OK";
                default:
                    // Any license type other than Evaluation or Permanent throws, so adding a new
                    // type needs a case here.
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion
    }
}
