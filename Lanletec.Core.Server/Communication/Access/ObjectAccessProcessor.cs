/*
 * Filters object access events and stores those that pass in the database, returning whether each
 * was stored. An event is dropped if its name matches a collector exclude entry, or, when the
 * "TrackOnlyConfiguredFileSystemPaths" setting is on, if it falls outside every stored file-system
 * path of its server. The setting is read at construction and read again whenever a
 * configuration-changed message arrives through the event aggregator.
 */
using System;
using System.Linq;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.Messages;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Events;

namespace Lanletec.Core.Server.Communication.Access
{
    public class ObjectAccessProcessor : IObjectAccessProcessor,
                                         IHandler<ConfigurationChangedMessage>
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly object _syncRoot = new object();

        private readonly IDatabaseManager _databaseManager;
        private readonly ICollectorSettings _collectorSettings;

        /// <summary>
        /// Reloaded from the database on each configuration change; when true, only events under a
        /// stored path of their server are kept.
        /// </summary>
        private bool _trackOnlyConfigured;

        #endregion

        #region Constructors

        public ObjectAccessProcessor(IDatabaseManager databaseManager, ISettingsManager settingsManager, IEventAggregator eventAggregator)
        {
            _databaseManager = databaseManager;

            // Single throws unless exactly one collector has this id, so construction fails if
            // that entry is absent or duplicated.
            _collectorSettings = settingsManager.Collectors.Single(x => x.Id == "objectaccesscollector");

            eventAggregator.Subscribe(this);

            // Loads the flag up front so filtering is correct before any configuration message
            // arrives.
            ReloadConfiguration();
        }

        #endregion

        #region IObjectAccessProcessor

        public bool Process(ObjectAccessEvent accessEvent)
        {
            Logger.Trace("Processing event {0}", accessEvent);

            // Rejected events are never written; false tells the caller nothing was stored.
            if (!CheckEvent(accessEvent))
            {
                return false;
            }
            _databaseManager.AddObjectAccessEvent(accessEvent);
            return true;
        }

        #endregion

        #region IHandler<ConfigurationChangedMessage>

        public void Handle(ConfigurationChangedMessage message)
        {
            Logger.Debug("ConfigurationChangedMessage event");
            lock (_syncRoot)
            {
                ReloadConfiguration();
            }
        }

        #endregion

        #region Private Members

        private void ReloadConfiguration()
        {
            // Convert.ToBoolean turns a null value into false, which lifts the path restriction.
            _trackOnlyConfigured = Convert.ToBoolean(_databaseManager.GetFromConfiguration("TrackOnlyConfiguredFileSystemPaths"));
            Logger.Debug("Track only configured: {0}", _trackOnlyConfigured);
        }

        private bool CheckEvent(ObjectAccessEvent accessEvent)
        {
            // Exclusions are checked before tracking, and a null exclude list excludes nothing.
            if(_collectorSettings.Excludes != null && IsExcluded(accessEvent))
            {
                Logger.Trace("Skipping excluded event {0}", accessEvent);
                return false;
            }

            if (_trackOnlyConfigured && !IsTracked(accessEvent))
            {
                Logger.Trace("Skipping not tracked event {0}", accessEvent);
                return false;
            }
            return true;
        }

        private bool IsTracked(ObjectAccessEvent accessEvent)
        {
            // Queries the database on every call; with no stored objects for the server, the event
            // counts as untracked.
            return _databaseManager.GetFsObjects(accessEvent.Server).Any(x => Common.Utils.CheckPathContainsFolder(accessEvent.Name, x.LocalPath));
        }

        private bool IsExcluded(ObjectAccessEvent accessEvent)
        {
            // Blank entries are skipped and each entry is trimmed first, so " ~$ " is tested as
            // "~$", ignoring case.
            return _collectorSettings.Excludes.Any(x => !String.IsNullOrEmpty(x) && Common.Utils.Contains(accessEvent.Name, x.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
