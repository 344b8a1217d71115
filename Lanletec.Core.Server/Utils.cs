/*
 * Converts a loaded license into a LicenseInfo. It copies the identity, dates and per-resource
 * quantities, then runs expiration and signature validation to decide the State reported to
 * callers.
 */
using System;
using System.Linq;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.LicenseLibrary;
using Lanletec.Core.LicenseLibrary.Validation;
using License = Lanletec.Core.LicenseLibrary.License;
using LicenseState = Lanletec.Core.Interchange.License.LicenseState;
using LicenseType = Lanletec.Core.Interchange.License.LicenseType;

namespace Lanletec.Core.Server
{
    public static class Utils
    {
        public static LicenseInfo ToLicenseInfo(License license)
        {
            // State starts as Valid and is overwritten only when validation reports a failure or
            // throws. A library type of Demo maps to Demo, and every other type maps to Trial.
            LicenseInfo licenseInfo = new LicenseInfo
                {
                    Id = license.Id.ToString(),
                    Type = license.Type == LicenseLibrary.LicenseType.Demo ? LicenseType.Demo : LicenseType.Trial,
                    State = LicenseState.Valid,
                    Expiration = license.Expiration,
                    Number = license.Number,
                    ProductName = license.Product.Name,
                    ProductVersion = license.Product.Version,
                    QuantityDcs = license.Quantity.Get(Constants.QuantityDomanControllersKey),
                    QuantityWks = license.Quantity.Get(Constants.QuantityWorkstationsKey),
                    QuantityFss = license.Quantity.Get(Constants.QuantityFileServersKey),
                    QuantityUsers = license.Quantity.Get(Constants.QuantityUsersKey)
                };
            try
            {
                // Unlike LicenseManager.Validate, this check includes the expiration date, so a
                // license accepted by Add can later show here as Expired.
                var failures = license
                    .Validate()
                    .ExpirationDate()
                    .And()
                    .Signature(Constants.PublicKey)
                    .AssertValidLicense().ToList();

                if (failures.Any())
                {
                    // Only the first failure is used. An expiration failure sets Expired with no
                    // error text, and any other failure sets Invalid along with its message.
                    var failure = failures.First();
                    if (failure.GetType() == typeof(LicenseExpiredValidationFailure))
                        licenseInfo.State = LicenseState.Expired;
                    else
                    {
                        licenseInfo.State = LicenseState.Invalid;
                        licenseInfo.Error = failure.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during validation is reported as Invalid with the exception's
                // message, not rethrown, so Get can still return this license.
                licenseInfo.State = LicenseState.Invalid;
                licenseInfo.Error = ex.Message;
            }
            
            return licenseInfo;
        }
    }
}
