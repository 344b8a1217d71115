/*
 * Reads logon and object access events by filter, each with a matching count. The Interchange
 * prefix is needed because this namespace has its own types with the same names.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.Events;

namespace Lanletec.Core.Internal.Events
{
    public interface IEventsManager
    {
        IEnumerable<Interchange.Events.DcLogonEvent> GetDomainLogonEvents(LogonEventsFilter filter);
        long GetDomainLogonEventsCount(LogonEventsFilter filter);

        IEnumerable<Interchange.Events.ObjectAccessEvent> GetObjectAccessEvents(AccessEventsFilter filter);
        long GetObjectAccessEventsCount(AccessEventsFilter filter);
    }
}
