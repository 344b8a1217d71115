/*
 * Collector record with a numeric Id; Start and Stop do nothing here and are virtual, so
 * subclasses can supply the work.
 */
namespace Lanletec.Core.Interchange.EventSources
{
    public class EventCollector : EventCollectorDescription
    {
        public EventCollector()
        {
        }

        public EventCollector(long id, string name)
            : base(name)
        {
            Id = id;
        }

        public long Id { get; set; }

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }
    }
}
