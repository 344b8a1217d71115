/*
 * Registers, looks up, deletes and refreshes computer event sources. It stores them through the
 * database manager and asks the principals manager for directory details. Adding a source turns an
 * IP address into a computer name, then takes the name and domain-controller status from the
 * directory record. It then rejects a duplicate of that name and type and stores a new
 * description. Updating goes through the stored ids and fills in roles only for computer sources
 * whose roles are still Unknown, then writes the result back.
 */
using System;
using System.Net;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventSources;
using Lanletec.Core.Interchange.Principals;

namespace Lanletec.Core.Server
{
    public class ComputerEventSourceManager : IEventSourceManager
    {
        private readonly IDatabaseManager _databaseManager;
        private readonly IPrincipalsManager _principalsManager;

        public ComputerEventSourceManager(IDatabaseManager databaseManager, IPrincipalsManager principalsManager)
        {
            _databaseManager = databaseManager;
            _principalsManager = principalsManager;
        }

        #region IEventSourceManager Members

        public Interchange.EventSources.EventSource Get(Int64 id)
        {
            var eventSource = _databaseManager.GetEventSource(id);
            if (eventSource == null)
                throw new Exception(string.Format("Event source '{0}' not registered", id));

            return eventSource;
        }

        /// <summary>
        /// Roles start as Computer and become DomainController only when Common.Utils.IsDc accepts
        /// the directory record's UserAccountControl value. A name that cannot be resolved ends the
        /// call with an exception before anything is stored.
        /// </summary>
        public Interchange.EventSources.EventSource Add(string name, Interchange.EventSources.EventSourceType type)
        {
            Logger.Debug("Trying to add '{0}'", name);

            var roles = Interchange.EventSources.EventSourceRoles.Computer;

            try
            {
                // if name is IP, resolve it
                IPAddress ip;
                if (IPAddress.TryParse(name, out ip))
                {
                    var computerNameByIp = _principalsManager.GetComputerNameByIp(name);

                    if (computerNameByIp == null)
                        throw new Exception(string.Format("Can't resolve computer name by IP '{0}'", name));

                    name = computerNameByIp;
                }

                var computer = _principalsManager.GetComputerByName(name);
                if (computer == null)
                    throw new Exception(string.Format("Can't resolve computer '{0}'", name));

                // The directory's spelling of the name replaces the caller's, so the duplicate
                // check and the stored record both use the resolved name.
                name = computer.Name;

                if (Common.Utils.IsDc(computer.UserAccountControl))
                {
                    Logger.Debug("Computer '{0}' marked as DC", name);
                    roles = Interchange.EventSources.EventSourceRoles.DomainController;
                }
            }
            catch (Exception e)
            {
                // The log entry carries the name as it stood when the failure happened, and the
                // exception is then rethrown unchanged.
                Logger.Error(e, "Can't get information about computer '{0}'", name);
                throw;
            }

            // This check sits outside the try block, so an already registered source is reported
            // to the caller without being logged here.
            var existingEventSource = _databaseManager.GetEventSource(name, type);
            if (existingEventSource != null)
                throw new Exception(string.Format("Event source '{0}' already registered", name));

            var eventSource = new Interchange.EventSources.EventSourceDescription(name, type, roles);
            return _databaseManager.AddEventSource(eventSource);
        }

        public void Delete(Int64 id)
        {
            Logger.Debug("Trying to delete '{0}'", id);

            _databaseManager.DeleteEventSource(id);
        }

        public void Update()
        {
            try
            {
                // The single-id Update overload is passed as the action for each stored id.
                Common.Utils.ForEach(_databaseManager.GetEventSourceIds(), Update);
            }
            catch (Exception e)
            {
                // An exception reaching this handler is logged and swallowed, so callers of this
                // overload never see it.
                Logger.Error(e, "Can't update computers info");
            }
        }

        public void Update(Int64 eventSourceId)
        {
            var eventSource = _databaseManager.GetEventSource(eventSourceId);
            // Only computer sources with Unknown roles are refreshed. Sources already classified
            // are left alone and nothing is written for them.
            if (eventSource.Type == Interchange.EventSources.EventSourceType.Computer && eventSource.Roles == Interchange.EventSources.EventSourceRoles.Unknown)
            {
                Logger.Debug("Updating roles for '{0}'", eventSource.Name);

                var computer = _principalsManager.GetComputerByName(eventSource.Name);
                // A computer missing from the directory is skipped without an error, leaving its
                // roles Unknown for a later pass.
                if (computer == null)
                    return;

                if (Common.Utils.IsDc(computer.UserAccountControl))
                {
                    eventSource.Roles = Interchange.EventSources.EventSourceRoles.DomainController;
                    Logger.Debug("Computer '{0}' marked as DC", eventSource.Name);
                }
                else
                {
                    eventSource.Roles = Interchange.EventSources.EventSourceRoles.Computer;
                    Logger.Debug("Computer '{0}' marked as workstation", eventSource.Name);
                }

                _databaseManager.UpdateEventSource(eventSourceId, eventSource);
            }
        }

        #endregion

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
