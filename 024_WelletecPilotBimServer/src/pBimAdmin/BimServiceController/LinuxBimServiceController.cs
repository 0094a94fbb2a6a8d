namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
    partial class LinuxBimServiceController : IBimServiceController
    {
    }
}
