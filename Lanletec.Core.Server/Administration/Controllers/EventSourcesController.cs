/*
 * Lists, fetches, creates and deletes event sources for authenticated users. Every action shares
 * the DefaultAction name, and Web API picks one by HTTP verb and by which query parameters are
 * present, so GET without id lists all sources and GET with id fetches one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using NLog;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Internal.EventSources;

namespace Lanletec.Core.Server.Administration.Controllers
{
    public class EventSourcesController:ApiController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IEventSourcesManager _eventSourcesManager;

        public EventSourcesController(IEventSourcesManager eventSourcesManager)
        {
            _eventSourcesManager = eventSourcesManager;
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public IEnumerable<EventSource> Get()
        {
            Logger.Debug("Get all event sources request");
            var ids = _eventSourcesManager.GetEventSourceIds();
            // This makes one manager lookup per id, and ToList runs all of them inside the action
            // rather than later during response serialization.
            return ids.Select(x => _eventSourcesManager.GetEventSource(x)).ToList();
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public EventSource Get(long id)
        {
            Logger.Debug("Get event source '{0}' request", id);
            return _eventSourcesManager.GetEventSource(id);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public EventSource Post(string name, EventSourceType type)
        {
            Logger.Debug("New event source '{0}' type '{1}' request", name, type);
            return _eventSourcesManager.AddEventSource(name, type);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public void Delete(long id)
        {
            Logger.Debug("Delete event source '{0}' request", id);
            _eventSourcesManager.DeleteEventSource(id);
        }
    }
}
