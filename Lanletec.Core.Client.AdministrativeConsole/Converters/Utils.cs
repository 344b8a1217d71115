/*
 * Formats two counts as "available \ quantity", for example 3 and 10 give "3 \ 10", while a
 * quantity of zero is shown as "-".
 */
using System;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class Utils
    {
        public static string FormatAvailableQuantity(long available, long quantity)
        {
            if (quantity == 0)
            {
                // unlimited
                return "-";
            }
            return String.Concat(available, " \\ ",quantity );
        }
    }
}
