/*
 * Converts between a sequence of strings and a single comma-joined string for two-way binding.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class StringsEnumerableConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var strings = value as IEnumerable<string>;
            if (strings == null)
                return null;

            return string.Join(",", strings);
        }

        /// <summary>
        /// Empty pieces from doubled or trailing commas are dropped, so "a,,b," gives a and b.
        /// Whitespace is kept, and the result is a lazily evaluated sequence.
        /// </summary>
        public override object ConvertBack(object value)
        {
            var s = value as string;
            if (string.IsNullOrEmpty(s))
                return null;

            var items = s.Split(',');
            return items.Where(x => !string.IsNullOrEmpty(x));
        }
        #endregion
    }
}
