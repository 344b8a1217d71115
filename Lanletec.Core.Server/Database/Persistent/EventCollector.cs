/*
 * Collector record tied to an event source by EventSourceId, with last sync time and error text.
 */
namespace Lanletec.Core.Server.Database.Persistent
{
    public class EventCollector
    {
        public long Id { get; set; }

        public long EventSourceId { get; set; }

        private string _name;
        public string Name
        {
            get { return _name; }
            // Lowercases the name with no "N/A" substitution, so a null name throws.
            set { _name = value.ToLower(); }
        }

        public System.DateTime LastSync { get; set; }

        public string ErrorMessage { get; set; }
    }
}
