namespace Lanletec.Core.Internal.EventCollectors
{
    public interface IEventCollectorManager
    {
        /// <summary>
        /// Both ids are set before Start, so the collector knows which source and collector it
        /// serves.
        /// </summary>
        long EventSourceId { get; set; }
        long CollectorId { get; set; }

        /// <summary>
        ///     Starts collecting events.
        /// </summary>
        void Start();

        /// <summary>
        ///     Stops collecting events.
        /// </summary>
        void Stop();
    }
}
