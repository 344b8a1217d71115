/*
 * Negates a boolean for binding; null or a non-bool value becomes null, because negating a null
 * bool? stays null.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class ReverseBooleanConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var valueBool = value as bool?;
            return !valueBool;
        }
        #endregion
    }
}
