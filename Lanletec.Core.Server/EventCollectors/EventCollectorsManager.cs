/*
 * Keeps the running collector managers of one event source, keyed by collector id. Start reads the
 * source's collectors from the database and builds each one through CollectorManagersFactory,
 * starting it before recording it. Stop stops every recorded manager. AddCollector runs a license
 * check, stores the collector in the database and then starts it. DeleteCollector does the reverse
 * order: it stops the collector, then deletes its database row. EventSourceId must be set before
 * any of these calls, because every database lookup and the factory read it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventCollectors;
using Lanletec.Core.Internal.EventSources;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.License;

namespace Lanletec.Core.Server.EventCollectors
{
    public class EventCollectorsManager : IEventCollectorsManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IDatabaseManager _databaseManager;
	    private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Running collector managers keyed by collector id. An entry is added only after its
        /// manager's Start has returned, so Stop and DeleteCollector only ever reach collectors
        /// that did start.
        /// </summary>
        private readonly IDictionary<long, IEventCollectorManager> _managers = new ConcurrentDictionary<long, IEventCollectorManager>();

        public EventCollectorsManager(IDatabaseManager databaseManager, ILicenseManager licenseManager)
        {
            _databaseManager = databaseManager;
	        _licenseManager = licenseManager;
        }

        /// <summary>
        /// Set by the owner right after resolving this instance and before Start. It scopes every
        /// database call here and is passed to the factory for each collector.
        /// </summary>
        public long EventSourceId { get; set; }

        public void Start()
        {
            // A collector that fails to start is logged and left out, so the rest still start and
            // the owner still keeps this manager, through which it stops them.
            _databaseManager.GetEventSource(EventSourceId).Collectors.ForEach(x =>
            {
                try
                {
                    Start(x.Id);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Can't start collector '{0}' for event source '{1}'", x.Id, EventSourceId);
                }
            });
        }

        public void Stop()
        {
            // Each tracked collector goes through Stop(long), which stops its manager and then
            // removes its entry.
            _managers.Keys.ForEach(Stop);
        }

        public EventCollector AddCollector(EventCollectorDescription collectorDescription)
        {
        	// The license check runs before the database write, so a refused collector is never
        	// stored or started, and its exception reaches the caller.
        	CheckLicense(collectorDescription);
            var collector = _databaseManager.AddEventSourceCollector(EventSourceId, collectorDescription);
            Start(collector.Id);
            return collector;
        }

		/// <summary>
		/// Only the two collector names below are checked, each against the license of its own
		/// product. Any other name passes with no license lookup.
		/// </summary>
		private void CheckLicense(EventCollectorDescription collectorDescription)
		{
			if (collectorDescription.Name == "dclogonscollector")
			{
				var licenseInfo = _licenseManager.Get("CysaNor Logon Reporter");
                CheckLicense(collectorDescription, licenseInfo);
			}
            else if (collectorDescription.Name == "objectaccesscollector")
			{
                var licenseInfo = _licenseManager.Get("CysaNor File System Auditor");
                CheckLicense(collectorDescription, licenseInfo);
			}
		}

        private void CheckLicense(EventCollectorDescription collectorDescription, LicenseInfo licenseInfo)
        {
            var eventSource = _databaseManager.GetEventSource(EventSourceId);
            // Strips the product prefix so messages show the short name, e.g. "CysaNor File System
            // Auditor" becomes "File System Auditor".
            var productName = licenseInfo.ProductName.Replace("CysaNor ", "");
            // Expiry is checked first, so an expired license always gives the renewal message,
            // whatever the counts say.
            if (licenseInfo.State == LicenseState.Expired)
            {
                throw new Exception(productName + ": The product license has expired and must be renewed.\n\nFor more information go to http://vendor.example/pricing");
            }
            var limitReached = false;
            if (collectorDescription.Name == "dclogonscollector")
            {
                // Event sources with the authentication-server role count against the DC figures,
                // and all others against the workstation figures. The limit counts as reached once
                // the available figure is at least the quantity: 5 >= 5 refuses a new collector,
                // while 4 >= 5 allows it.
                limitReached = eventSource.Roles.HasFlag(EventSourceRoles.AuthenticationServer) ? licenseInfo.AvailableDcs >= licenseInfo.QuantityDcs : licenseInfo.AvailableWks >= licenseInfo.QuantityWks;
            }
            else if (collectorDescription.Name == "objectaccesscollector")
            {
                limitReached = licenseInfo.AvailableFss >= licenseInfo.QuantityFss;
            }
            // Either the license's own exceeded flag or the per-kind count refuses the add. Only
            // the message differs between trial licenses and all other license types.
            if (licenseInfo.Exceeded || limitReached)
            {
                if (licenseInfo.Type == LicenseType.Trial)
                {
                    throw new Exception(productName + ": You have exceeded the number of monitored computers allowed with a trial license. Please purchase a commercial license to remove this restriction.\n\nFor more information go to http://vendor.example/pricing");
                }
                if (licenseInfo.Type != LicenseType.Trial)
                {
                    throw new Exception(productName + ": You have exceeded the number of monitored computers allowed with this license. Please purchase additional licenses to remove this restriction.\n\nFor more information go to http://vendor.example/pricing");
                }
            }
        }

        public void DeleteCollector(long id)
        {
            // The collector is stopped before its row is deleted. Stop(long) expects the id to be
            // tracked in _managers.
            Stop(id);
            _databaseManager.DeleteEventSourceCollector(EventSourceId, id);
        }

        private void Start(long id)
        {
            Logger.Debug("Starting collector '{0}' for event source '{1}'", id, EventSourceId);
            // The manager is started before it is recorded, so a start failure leaves no entry in
            // _managers.
            var manager = CreateManager(id);
            manager.Start();
            _managers.Add(id, manager);
        }

        private void Stop(long id)
        {
            Logger.Debug("Stopping collector '{0}' for event source '{1}", id, EventSourceId);
            // The indexer requires the id to be tracked. The entry is removed only after the
            // manager's Stop returns.
            var manager = _managers[id];
            manager.Stop();
            _managers.Remove(id);
        }

        private IEventCollectorManager CreateManager(long id)
        {
            // Collector managers factory depends on parent instance (eventSourceId) and current id to create child instance.
            // Which is why the IoC path is not used here. In this situation we cannot pass the parent to the constructor,
            // so just passing the parent instance id.
            return CollectorManagersFactory.Create(EventSourceId, id);
        }
    }
}
