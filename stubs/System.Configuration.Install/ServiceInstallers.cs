// Stand-in for the service installers of .NET Framework's System.ServiceProcess.dll
// (ServiceProcessInstaller, ServiceInstaller, ServiceAccount), which build on
// System.Configuration.Install and are not in .NET's System.ServiceProcess.ServiceController.
// They hold the settings a service is registered with; registering is installutil's work.
using System.Configuration.Install;

namespace System.ServiceProcess
{
    public enum ServiceAccount
    {
        LocalService,
        NetworkService,
        LocalSystem,
        User
    }

    /// <summary>The account the service process runs under.</summary>
    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; } = ServiceAccount.User;
    }

    /// <summary>The name, description and start mode a service is registered with.</summary>
    public class ServiceInstaller : Installer
    {
        public string ServiceName { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public ServiceStartMode StartType { get; set; } = ServiceStartMode.Manual;
    }
}
