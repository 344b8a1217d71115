/*
 * Caliburn.Micro bootstrapper that wires up the console at startup. Configure loads the NLog
 * configuration, sets up the IoC container and registers a $text message-binding value. The
 * overridden lookup methods send all framework resolution through IoC, and OnStartup then shows
 * MainViewModel as the root window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using NLog;
using ILogger = NLog.ILogger;

namespace Lanletec.Core.Client.AdministrativeConsole
{
    public class AppBootstrapper : BootstrapperBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passing true ties the bootstrapper to the WPF Application; Initialize triggers
        /// Configure, so container setup happens before OnStartup.
        /// </summary>
        public AppBootstrapper() : base(true)
        {
            Initialize();
        }

        public static T GetInstance<T>()
        {
            return IoC.Get<T>();
        }

        protected override void Configure()
        {
            // The designer hosts views without the real runtime, so logging and container setup
            // are skipped there.
            if (Execute.InDesignMode)
                return;

            LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration("AdministrativeConsole.NLog.config", true);
            Logger.Debug("Trying to start application");
            // GetInstance, GetAllInstances, BuildUp and the root view model lookup all depend on
            // this container, so it must be configured before any resolution.
            IoC.Configure(new Configurator.Configurator());

            // Lets action messages pass $text, which resolves to the Text of the TextBox that
            // raised the action; a source of any other control type fails the cast.
            MessageBinder.SpecialValues["$text"] = context =>
            {
                // ReSharper disable PossibleNullReferenceException
                var textBox = (TextBox)context.Source;
                // ReSharper restore PossibleNullReferenceException

                return textBox.Text;
            };
        }

        /// <summary>
        /// The key argument is ignored; lookup is by type only.
        /// </summary>
        protected override object GetInstance(Type serviceType, string key)
        {
            return IoC.Get(serviceType);
        }
        
        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return IoC.GetAll(serviceType);
        }

        protected override void BuildUp(object instance)
        {
            IoC.Inject(instance);
        }
        
        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            Logger.Debug("Trying to show MainViewModel");
            base.OnStartup(sender, e);
            // The settings dictionary sets the Title property of the root window.
            DisplayRootViewFor<ViewModels.MainViewModel>(new Dictionary<string, object> { { "Title", "CysaNor File System Auditor" } });
        }
    }
}
