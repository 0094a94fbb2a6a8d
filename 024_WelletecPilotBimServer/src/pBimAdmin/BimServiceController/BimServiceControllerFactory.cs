/*
 * Declares an internal class with no members.
 */
namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
    class BimServiceControllerFactory
    {
    }
}
