/*
 * Windows service wrapper: on start it logs unhandled process exceptions, loads the NLog
 * configuration, then builds and starts a SystemManager, which it finishes on stop. Logging is
 * configured before SystemManager starts so startup messages are written.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using NLog;
using NLog.Config;

namespace Lanletec.Core.Server
{
    public class Service : ServiceBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private SystemManager _system;
        private IContainer components;

        public Service()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // The true argument ignores errors in the config file instead of throwing.
            LogManager.Configuration = new XmlLoggingConfiguration("Server.NLog.config", true);
            _system = new SystemManager();
            _system.Start();
        }

        protected override void OnStop()
        {
            // Requires OnStart to have run, since _system is only set there.
            _system.Finish();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A non-Exception ExceptionObject becomes null here, so only the message is logged.
            Logger.Error(e.ExceptionObject as Exception, "Application critical error");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Lanletec Server";
        }
    }
}
