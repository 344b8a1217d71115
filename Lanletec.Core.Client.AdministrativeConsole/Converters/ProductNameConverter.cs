/*
 * Strips the product-name prefix from a string and returns null for null or empty input; a value
 * that is not a string makes the cast throw.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class ProductNameConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var productName = (string)value;
            return string.IsNullOrEmpty(productName) ? null : productName.Replace("CysaNor ", "");
        }
        #endregion
    }
}
