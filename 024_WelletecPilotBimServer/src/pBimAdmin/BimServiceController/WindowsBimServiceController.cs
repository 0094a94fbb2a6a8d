namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
    partial class WindowsBimServiceController : IBimServiceController
    {
    }
}
