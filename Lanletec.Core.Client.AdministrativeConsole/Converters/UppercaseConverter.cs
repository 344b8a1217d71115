/*
 * Uppercases a string using the current culture's rules; any value that is not a string, including
 * null, yields null.
 */
using System;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class UppercaseConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            if (!(value is string))
                return null;

            return value.ToString().ToUpper();
        }
        #endregion
    }
}
