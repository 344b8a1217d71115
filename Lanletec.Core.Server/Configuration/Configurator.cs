/*
 * Registers the server's services with a Ninject kernel. The first group is bound in singleton
 * scope, so every consumer of one kernel shares a single instance. The second group has no scope
 * and falls back to Ninject's transient default, building a new instance on each resolve. The
 * final binding lets Web API resolve through this same kernel.
 */
using System.Web.Http.Dependencies;
using Ninject;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Principals;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.AD;
using Lanletec.Core.Internal.Configuration;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.EventCollectors;
using Lanletec.Core.Internal.Events;
using Lanletec.Core.Internal.EventSources;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Reports;
using Lanletec.Core.Server.Communication;
using Lanletec.Core.Server.Communication.Access;
using Lanletec.Core.Server.Communication.Logons;
using Lanletec.Core.Server.Database;
using Lanletec.Core.Server.EventCollectors;
using Lanletec.Core.Server.Reports;

namespace Lanletec.Core.Server.Configuration
{
    /// <summary>
    /// The server's bindings. Managers that hold state or run background work are shared single
    /// instances; the rest are created per use. Classes resolved as themselves (the controllers,
    /// AdministrationManager, ComputerEventSourceManager, EventCollectorsManager) need no binding.
    /// </summary>
    public class Configurator : IConfigurator
    {
        public void Configure(IKernel kernel)
        {
            // Shared, so every EventsCollector reads the admin name and password from this one
            // instance.
            kernel.Bind<ISettingsManager>().To<SettingsManager>().InSingletonScope();
            kernel.Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();
            kernel.Bind<ITaskManager>().To<TaskManager>().InSingletonScope();
            kernel.Bind<IAdManager>().To<AdManager>().InSingletonScope();
            kernel.Bind<ILicenseManager>().To<LicenseManager>().InSingletonScope();
            kernel.Bind<IPrincipalsManager>().To<PrincipalsManager>().InSingletonScope();
            kernel.Bind<IEventsCollectorsManager>().To<EventsCollectorsManager>().InSingletonScope();
            kernel.Bind<IEventProcessor>().To<EventProcessor>().InSingletonScope();
            kernel.Bind<IObjectAccessProcessor>().To<ObjectAccessProcessor>().InSingletonScope();
            kernel.Bind<IGroupsAndUsersReportsManager>().To<GroupsAndUsersReportsManager>().InSingletonScope();
            kernel.Bind<IEventsManager>().To<EventsManager>().InSingletonScope();

            // From here on each resolve yields a new object; one injected into a singleton stays
            // the same object for that singleton's lifetime.
            kernel.Bind<IMigrationManager>().To<Database.Migration.Manager>();
            kernel.Bind<IDatabaseManager>().To<DatabaseManager>();
            kernel.Bind<IDnsManager>().To<DnsManager>();
            kernel.Bind<IEventSourcesManager>().To<EventSourcesManager>();
            kernel.Bind<IEventPublisher>().To<EventPublisher>();
            kernel.Bind<IEventListener>().To<EventListener>();
            kernel.Bind<IDcLogonsProcessor>().To<DcLogonsProcessor>();
            kernel.Bind<IExportManager>().To<CsvExportManager>();
            kernel.Bind<IConfigurationManager>().To<CysaNor.Core.Server.ConfigurationManager>();
            kernel.Bind<ILoggerConfiguration>().To<CysaNor.Core.Server.LoggerConfiguration>();
            // Both collectors bind the same base type and differ only by name, so an unnamed
            // request for EventsCollector matches two bindings; ask for one by name, such as
            // "dclogonscollector".
            kernel.Bind<CysaNor.Core.Server.EventCollectors.EventsCollector>().To<DcLogonsCollector>().Named("dclogonscollector");
            kernel.Bind<CysaNor.Core.Server.EventCollectors.EventsCollector>().To<CysaNor.Core.Server.EventCollectors.ObjectAccessCollector>().Named("objectaccesscollector");
            kernel.Bind<IEventLogReaderManager>().To<EventLogReaderManager>();
            // ToMethod builds a new resolver on each resolve, wrapping ctx.Kernel, the kernel
            // doing the resolving; a type it can't build comes back as null rather than an
            // exception.
            kernel.Bind<IDependencyResolver>().ToMethod(ctx => new DependencyResolver(ctx.Kernel));
        }
    }
}
