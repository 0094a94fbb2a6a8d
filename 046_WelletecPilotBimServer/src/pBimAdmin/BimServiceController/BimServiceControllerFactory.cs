/*
 * Picks a service controller for the running platform: the Windows service manager on Windows, and
 * systemd through systemctl on any other system.
 */
using System;

namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
    class BimServiceControllerFactory
    {
        public IBimServiceController CreateServiceController(string serviceName)
        {
            if (OperatingSystem.IsWindows())
                return new WindowsBimServiceController(serviceName);
            return new LinuxBimServiceController(serviceName);
        }
    }
}
