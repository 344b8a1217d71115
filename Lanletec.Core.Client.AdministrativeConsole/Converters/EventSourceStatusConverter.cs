/*
 * Reduces an EventSource to the string "ok" or "error" for binding. It reports error when the
 * source itself or any of its collectors has an error message, and returns null for a value that
 * is not an EventSource.
 */
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class EventSourceStatusConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        public override object Convert(object value)
        {
            var source = value as EventSource;
            if (source == null)
                return null;

            if (!string.IsNullOrEmpty(source.ErrorMessage))
                return "error";

            // Stops at the first collector whose error, looked up by collector name through
            // CollectorUtils.GetError, is non-empty.
            foreach (var collector in source.Collectors)
            {
                var err = CollectorUtils.GetError(source, collector.Name);
                if (!string.IsNullOrEmpty(err))
                    return "error";
            }

            return "ok";
        }
        #endregion
    }
}
