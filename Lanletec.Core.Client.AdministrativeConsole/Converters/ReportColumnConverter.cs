/*
 * Formats one report cell, choosing the rule by the binding's ConverterParameter, which names the
 * column. Unknown columns and a missing parameter yield null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class ReportColumnConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = parameter as string;
            if (path == null)
                return null;

            switch (path)
            {
                case "BadPwdCount":
                    // A BadPwdCount of 0 is shown as "<unknown>", and any other count passes
                    // through unchanged; the value must be a boxed int for the cast.
                    return (int)value == 0 ? "<unknown>" : value;
                case "WhenChanged":
                case "LastLogonTimeStamp":
                case "BadPasswordTime":
                    // A null result from TimeConverter means the timestamp is unset, so "<not
                    // set>" is shown instead.
                    var dateTime = new TimeConverter().Convert(value);
                    return dateTime == null ? "<not set>" : dateTime;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
