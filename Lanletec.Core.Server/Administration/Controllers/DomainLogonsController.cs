/*
 * Answers domain logon event queries for authenticated users. Both actions read a
 * LogonEventsFilter from the JSON body and hand it to the events manager: one returns the matching
 * events, the other only their count.
 */
using System.Collections.Generic;
using System.Web.Http;
using NLog;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Internal.Events;
using DcLogonEvent = Lanletec.Core.Interchange.Events.DcLogonEvent;

namespace Lanletec.Core.Server.Administration.Controllers
{
    public class DomainLogonsController:ApiController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IEventsManager _eventsManager;

        public DomainLogonsController(IEventsManager eventsManager)
        {
            _eventsManager = eventsManager;
        }

        [AuthorizeVerifiedUsers]
        [ActionName("All")]
        public IEnumerable<DcLogonEvent> PostAll([FromBody]LogonEventsFilter filter)
        {
            Logger.Debug("Generate domain logon events request");
            return _eventsManager.GetDomainLogonEvents(filter);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("count")]
        public long PostCount([FromBody]LogonEventsFilter filter)
        {
            Logger.Debug("Generate domain logon events count request");
            return _eventsManager.GetDomainLogonEventsCount(filter);
        }
    }
}
