/*
 * Turns true into Collapsed and false into Visible; any value that is not a bool, including null,
 * also collapses the element.
 */
using System.Windows;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class ReverseBooleanVisibilityConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            if (!(value is bool))
                return Visibility.Collapsed;

            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion
    }
}
