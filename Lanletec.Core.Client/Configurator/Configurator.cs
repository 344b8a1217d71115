/*
 * Wires the client's services into a Ninject kernel, mapping each interface to one concrete class;
 * most bindings are singletons, so all consumers share one instance.
 */
using System;
using Caliburn.Micro;
using Ninject;
using Lanletec.Core.Internal.AD;
using Lanletec.Core.Internal.Configuration;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Network;
using Lanletec.Core.Internal.Storages;
using Lanletec.Core.Internal.UiManager;

namespace Lanletec.Core.Client.Configurator
{
    public class Configurator : IConfigurator
    {
        public void Configure(IKernel kernel)
        {
            // The delegate calls IoC.GetKernel() each time it is invoked instead of reusing the
            // kernel passed to Configure.
            kernel.Bind<Func<IKernel>>().ToMethod(
                ctx => () => IoC.GetKernel());

            // With no scope given, Ninject's transient default applies, so every resolution of
            // these two interfaces builds a new object.
            kernel.Bind<IWindowManager>().To<WindowManager>();
            kernel.Bind<IExportManager>().To<CsvExportManager>();
            // Singleton scope keeps one instance per kernel, shared from here on.
            kernel.Bind<ISettingsManager>().To<SettingsManager>().InSingletonScope();
            kernel.Bind<INetworkConnector>().To<JsonNetworkConnector>().InSingletonScope();
            kernel.Bind<IUiManager>().To<UiManager>().InSingletonScope();
            kernel.Bind<IEventAggregator>().To<Lanletec.Core.Common.EventAggregator>().InSingletonScope();
            kernel.Bind<ISourcesStorage>().To<SourcesStorage>().InSingletonScope();
            kernel.Bind<ITaskManager>().To<Lanletec.Core.Common.TaskManager>().InSingletonScope();
            kernel.Bind<IAdManager>().To<AdManager>().InSingletonScope();
            kernel.Bind<IServerManager>().To<ServerManager>().InSingletonScope();
        }
    }
}
