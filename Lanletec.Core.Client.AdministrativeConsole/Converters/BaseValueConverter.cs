/*
 * Base for one-way converters: subclasses implement only the single-argument Convert, and the
 * IValueConverter entry points drop targetType, parameter and culture before delegating.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public abstract class BaseValueConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public abstract object Convert(object value);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack(value);
        }

        /// <summary>
        /// Converting back throws unless a subclass overrides this, as StringsEnumerableConverter
        /// does.
        /// </summary>
        public virtual object ConvertBack(object value)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
