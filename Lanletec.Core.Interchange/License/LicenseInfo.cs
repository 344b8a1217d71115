/*
 * License details: type, state, expiry and product data. For each of the Dcs, Wks, Fss and Users
 * categories it holds a Quantity and an Available count. Each QuantityExceeded property compares
 * one such pair, and Exceeded combines them, skipping any category whose Quantity is zero or less.
 */
using System;

namespace Lanletec.Core.Interchange.License
{
    public enum LicenseType
    {
        Trial,

        Standard,

        // Names the callers use for the same types.
        Demo = Trial,
        /// <summary>
        /// These aliases share values with Trial and Standard, so a stored type cannot tell Demo
        /// from Evaluation, or Permanent from Subscription.
        /// </summary>
        Evaluation = Trial,
        Permanent = Standard,
        Subscription = Standard
    }

    public enum LicenseState
    {
        Normal,

        Expired,

        Error,

        // Names the callers use for the same states.
        Valid = Normal,
        /// <summary>
        /// Invalid and NoLicense both equal Error, and Valid and OK both equal Normal, so
        /// comparisons cannot separate them.
        /// </summary>
        Invalid = Error,
        OK = Normal,
        NoLicense = Error
    }

    public class LicenseInfo
    {
        public string Id { get; set; }
        public LicenseType Type { get; set; }
        public LicenseState State { get; set; }
        public string Error { get; set; }
        public DateTime Expiration { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string Number { get; set; }
        public int QuantityDcs { get; set; }
        public int QuantityWks { get; set; }
        public int QuantityFss { get; set; }
        public long QuantityUsers { get; set; }

        public int AvailableDcs { get; set; }
        public int AvailableWks { get; set; }
        public int AvailableFss { get; set; }
        public long AvailableUsers { get; set; }

        /// <summary>
        /// Checks run in order and stop at the first hit. QuantityDcs 5 with AvailableDcs 6 returns
        /// true. QuantityDcs 0 skips that category even when AvailableDcs is 3, though
        /// DcsQuantityExceeded alone reports true then.
        /// </summary>
        public bool Exceeded
        {
            get
            {
                if (QuantityDcs > 0 && DcsQuantityExceeded)
                {
                    return true;
                }

                if (QuantityWks > 0 && WksQuantityExceeded)
                {
                    return true;
                }

                if (QuantityFss > 0 && FssQuantityExceeded)
                {
                    return true;
                }

                if (QuantityUsers > 0 && UsersQuantityExceeded)
                {
                    return true;
                }

                return false;
            }
        }

        public bool DcsQuantityExceeded
        {
            get
            {
                // Strictly greater, so equal counts are not exceeded: 5 of 5 gives false.
                return AvailableDcs > QuantityDcs;
            }
        }

        public bool WksQuantityExceeded
        {
            get
            {
                return AvailableWks > QuantityWks;
            }
        }

        public bool FssQuantityExceeded
        {
            get
            {
                return AvailableFss > QuantityFss;
            }
        }

        public bool UsersQuantityExceeded
        {
            get
            {
                return AvailableUsers > QuantityUsers;
            }
        }
    }
}
