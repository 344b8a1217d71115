/*
 * Contract for handling one domain controller logon event.
 */
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Server.Communication.Logons
{
    public interface IDcLogonsProcessor
    {
        bool Process(DcLogonEvent logonEvent);
    }

}
