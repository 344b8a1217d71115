/*
 * Contract for handling one object access event and reporting a boolean outcome.
 */
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Server.Communication.Access
{
    public interface IObjectAccessProcessor
    {
        bool Process(ObjectAccessEvent accessEvent);
    }
}
