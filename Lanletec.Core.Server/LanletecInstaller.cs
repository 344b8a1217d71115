using System.Configuration.Install;
using System.ServiceProcess;

namespace Lanletec.Core.Server
{
    /// <summary>
    /// RunInstaller(true) lets the installer tool find this class when the assembly is installed.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class LanletecInstaller : Installer
    {
        /// <summary>
        /// One process installer and one service installer register a single service for this
        /// executable.
        /// </summary>
        public LanletecInstaller()
        {
            // Instantiate installers for process and services.
            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new System.ServiceProcess.ServiceInstaller();

            // The services run under the system account.
            processInstaller.Account = ServiceAccount.LocalSystem;

            // The services are started automatically.
            serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            // ServiceName must equal those on ServiceBase derived classes.
            serviceInstaller.ServiceName = "Lanletec Server";

            // Add installers to collection. Order is not important.
            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);
        }
    }
}
