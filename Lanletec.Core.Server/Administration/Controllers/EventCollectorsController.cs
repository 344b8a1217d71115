/*
 * Adds and removes event collectors under an event source for authenticated users by passing the
 * request parameters to the collectors manager.
 */
using System.Web.Http;
using NLog;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Internal.EventCollectors;

namespace Lanletec.Core.Server.Administration.Controllers
{
    public class EventCollectorsController:ApiController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IEventsCollectorsManager _eventsCollectorsManager;

        public EventCollectorsController(IEventsCollectorsManager eventsCollectorsManager)
        {
            _eventsCollectorsManager = eventsCollectorsManager;
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public EventCollector Post(long eventSourceId, string name)
        {
            Logger.Debug("New event collector '{0}' for event source '{1}' request", name, eventSourceId);
            return _eventsCollectorsManager.AddEventCollector(eventSourceId, new EventCollectorDescription(name));
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public void Delete(long eventSourceId, long id)
        {
            Logger.Debug("Delete event collector '{0}' for event source '{1}' request", id, eventSourceId);
            _eventsCollectorsManager.DeleteEventCollector(eventSourceId, id);
        }
    }
}
