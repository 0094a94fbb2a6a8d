/*
 * Installer found through RunInstaller(true). It registers the service to start automatically
 * under the LocalSystem account.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Welletec.Pilot.Updater.Service
{
    [RunInstaller(true)]
    internal class UpdaterInstaller : System.Configuration.Install.Installer
    {
        private ServiceProcessInstaller _processInstaller;
        private readonly ServiceInstaller _serviceInstaller;

        public UpdaterInstaller()
        {
            _processInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstaller();

            _processInstaller.Account = ServiceAccount.LocalSystem;

            _serviceInstaller.StartType = ServiceStartMode.Automatic;
            // These strings match Program.SERVICE_NAME and DISPLAY_NAME but are separate literals,
            // so changing one does not change the other.
            _serviceInstaller.ServiceName = "PilotUpdater";
            _serviceInstaller.DisplayName = "Pilot Update Service";
            _serviceInstaller.Description = "Most important component for update Pilot complex";

            // The service installer and the process installer are added together, and both are run
            // as part of this installer.
            Installers.Add(_serviceInstaller);
            Installers.Add(_processInstaller);
        }
    }
}
