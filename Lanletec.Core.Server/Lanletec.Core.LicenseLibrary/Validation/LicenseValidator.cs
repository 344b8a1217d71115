/*
 * Holds the failure types and the fluent checker that License.Validate returns, used as
 * ExpirationDate().And().Signature(key) followed by AssertValidLicense. The checks share one
 * failure list, and each check looks at it before running. The signature check rebuilds the signed
 * text from the license and verifies it with BouncyCastle. Any error while verifying counts as a
 * bad signature, not as an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NLog;
using Org.BouncyCastle.Security;

namespace Lanletec.Core.LicenseLibrary.Validation
{
    public class ValidationFailure
    {
        public ValidationFailure(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Its own type lets callers tell an expired license apart from other failures without reading
    /// the message.
    /// </summary>
    public class LicenseExpiredValidationFailure : ValidationFailure
    {
        public LicenseExpiredValidationFailure(DateTime expiration)
            : base(string.Format("The license expired on {0:yyyy-MM-dd}", expiration))
        {
        }
    }

    /// <summary>
    /// Chained checks on a license. The checks run in the order they are chained; once one fails,
    /// later checks are skipped, so the first failure is the only one.
    /// </summary>
    public class LicenseValidator
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly License _license;
        private readonly List<ValidationFailure> _failures = new List<ValidationFailure>();

        public LicenseValidator(License license)
        {
            _license = license;
        }

        public LicenseValidator ExpirationDate()
        {
            // Both sides are local time, because Load parses Expiration as local. An Expiration at
            // midnight counts as expired from that midnight on, so the day it names is already
            // past it.
            if (_failures.Count == 0 && _license.Expiration < DateTime.Now)
                _failures.Add(new LicenseExpiredValidationFailure(_license.Expiration));
            return this;
        }

        /// <summary>
        /// Has no effect.
        /// </summary>
        public LicenseValidator And()
        {
            return this;
        }

        /// <summary>
        /// Checks the signature against a base64 X.509 SubjectPublicKeyInfo EC public key.
        /// </summary>
        public LicenseValidator Signature(string publicKey)
        {
            if (_failures.Count == 0 && !IsSignatureValid(publicKey))
                _failures.Add(new ValidationFailure("The license signature is not valid"));
            return this;
        }

        /// <summary>
        /// Throws nothing; the license is valid when the sequence is empty.
        /// </summary>
        public IEnumerable<ValidationFailure> AssertValidLicense()
        {
            return _failures;
        }

        private bool IsSignatureValid(string publicKey)
        {
            // A missing signature fails before the key is parsed and gives the same failure as a
            // wrong one.
            if (string.IsNullOrWhiteSpace(_license.Signature))
                return false;
            try
            {
                var signer = SignerUtilities.GetSigner("SHA-256withECDSA");
                // false puts the signer in verify mode; a public key that is not valid base64 or
                // not a supported key throws here.
                signer.Init(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey)));
                var data = Encoding.UTF8.GetBytes(_license.GetSignedData());
                signer.BlockUpdate(data, 0, data.Length);
                // Trim drops the whitespace around the base64 text inside the Signature element.
                return signer.VerifySignature(Convert.FromBase64String(_license.Signature.Trim()));
            }
            catch (Exception ex)
            {
                // Every error, a malformed key included, ends as an invalid signature.
                Logger.Debug(ex, "Can't check the license signature\n");
                return false;
            }
        }
    }
}
