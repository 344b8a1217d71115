/*
 * Builds the status text for one named collector of an EventSource. GetLastSync checks the input
 * type and then calls GetError first, so an error message takes priority over a sync time. Without
 * an error, the text is the last sync time in the current culture. It is "..." when the collector
 * has not synced yet, and "disabled" when the source lists no collector of that name.
 */
using System;
using System.Linq;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class CollectorUtils
    {
        public static string GetError(EventSource source, string collectorName)
        {
            var collectors = source.Collectors;
            // Only collectors with a non-empty ErrorMessage match here, so a same-named collector
            // without an error that comes earlier in the list is skipped.
            var collector = collectors.FirstOrDefault(x => x.Name == collectorName && !String.IsNullOrEmpty(x.ErrorMessage));
            if (collector != null && !String.IsNullOrEmpty(collector.ErrorMessage))
            {
                return collector.ErrorMessage;
            }
            return null;
        }

        public static string GetLastSync(object value, string collectorName)
        {
            var source = value as EventSource;
            if (source == null)
            {
                return null;
            }
            var error = GetError(source, collectorName);
            if (!String.IsNullOrEmpty(error))
            {
                return error;
            }
            var collectors = source.Collectors;
            var collector = collectors.FirstOrDefault(x => x.Name == collectorName);
            if (collector != null)
            {
                // default(DateTime) marks a collector that has never synced, so it is shown as
                // "..." instead of the minimum date.
                if (collector.LastSync != default(DateTime))
                {
                    return collector.LastSync.ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
                return "...";
            }
            return "disabled";
        }
    }
}
