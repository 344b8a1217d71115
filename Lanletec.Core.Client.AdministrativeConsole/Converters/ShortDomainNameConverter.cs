/*
 * Reduces a computer name to its short form through GetShortComputerName and lowercases it using
 * the current culture; null or empty input yields null.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class ShortDomainNameConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var stringValue = value as string;
            if (string.IsNullOrEmpty(stringValue))
                return null;

            return Lanletec.Core.Common.Utils.GetShortComputerName(stringValue).ToLower();
        }
        #endregion
    }
}
