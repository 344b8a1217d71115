/*
 * Stores every domain controller logon event in the database without filtering, logging each one
 * at trace level.
 */
using NLog;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Server.Communication.Logons
{
    public class DcLogonsProcessor : IDcLogonsProcessor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IDatabaseManager _databaseManager;

        public DcLogonsProcessor(IDatabaseManager databaseManager)
        {
            _databaseManager = databaseManager;
        }

        public bool Process(DcLogonEvent logonEvent)
        {
            Logger.Trace("Processing event {0}", logonEvent);
            _databaseManager.AddDcLogonEvent(logonEvent);
            // Always reports success, since no logon event is rejected here.
            return true;
        }

    }
}
