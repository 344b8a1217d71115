/*
 * Brings the server's subsystems up in a fixed order and stops them in reverse. Start registers
 * the configurator in the IoC container before resolving anything, then resolves settings, applies
 * migrations and starts the AD manager, license manager, computer info update, event collectors
 * and administrative API. Finish stops the API, collectors, license and AD managers and expects
 * Start to have completed.
 */
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Internal.AD;
using Lanletec.Core.Internal.Configuration;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventCollectors;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Server.Administration;
using Lanletec.Core.Server.Configuration;

namespace Lanletec.Core.Server
{
    public class SystemManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private AdministrationManager _adminManager;
        private IEventsCollectorsManager _collectorsManager;
        private IAdManager _adManager;
        private ILicenseManager _licenseManager;

        public void Start()
        {
            Logger.Debug(Common.Utils.GetLoggerHeader);
            Logger.Debug("Trying to load configuration");
            Lanletec.Core.IoC.Configure<IConfigurator>(new Configurator());

            // The result is discarded; this only resolves the settings manager before migration
            // runs.
            Lanletec.Core.IoC.Get<ISettingsManager>();

            Logger.Debug("Trying to apply migration");
            Lanletec.Core.IoC.Get<IMigrationManager>().Initialize();

            Logger.Debug("Trying to start AD manager");
            _adManager = Lanletec.Core.IoC.Get<IAdManager>();
            _adManager.Start();

            Logger.Debug("Trying to start license manager");
            _licenseManager = Lanletec.Core.IoC.Get<ILicenseManager>();
            _licenseManager.Start();

            Logger.Debug("Trying to update computers info");
            // A one-off update that is not kept, so Finish has nothing to stop for it.
            Lanletec.Core.IoC.Get<ComputerEventSourceManager>().Update();

            Logger.Debug("Trying to start event collectors");
            _collectorsManager = Lanletec.Core.IoC.Get<IEventsCollectorsManager>();
            _collectorsManager.Start();

            Logger.Debug("Trying to start administrative API");
            _adminManager = Lanletec.Core.IoC.Get<AdministrationManager>();
            _adminManager.StartListening();
        }

        public void Finish()
        {
            Logger.Debug("Trying to stop administrative API");
            // Stopping the API first means no administrative requests arrive while the rest shut
            // down.
            _adminManager.StopListening();

            Logger.Debug("Trying to stop event collectors");
            _collectorsManager.Stop();

            Logger.Debug("Trying to stop license manager");
            _licenseManager.Stop();

            Logger.Debug("Trying to stop AD manager");
            _adManager.Stop();
        }
    }
}
