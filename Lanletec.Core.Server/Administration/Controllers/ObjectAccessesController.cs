/*
 * Answers object access event queries for authenticated users by passing an AccessEventsFilter to
 * the events manager. It returns either the matching events or just their count.
 */
using System.Collections.Generic;
using System.Web.Http;
using NLog;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Internal.Events;
using ObjectAccessEvent = Lanletec.Core.Interchange.Events.ObjectAccessEvent;

namespace Lanletec.Core.Server.Administration.Controllers
{
    public class ObjectAccessesController:ApiController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IEventsManager _eventsManager;

        public ObjectAccessesController(IEventsManager eventsManager)
        {
            _eventsManager = eventsManager;
        }

        [AuthorizeVerifiedUsers]
        [ActionName("all")]
        public IEnumerable<ObjectAccessEvent> PostAll([FromBody]AccessEventsFilter filter)
        {
            Logger.Debug("Generate object access events request");
            return _eventsManager.GetObjectAccessEvents(filter);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("count")]
        public long PostCount(AccessEventsFilter filter)
        {
            Logger.Debug("Generate object access events count request");
            return _eventsManager.GetObjectAccessEventsCount(filter);
        }
    }
}
