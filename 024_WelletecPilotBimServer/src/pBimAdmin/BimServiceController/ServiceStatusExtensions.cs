/*
 * Declares an internal static class with no members defined.
 */
namespace Welletec.Pilot.BimServer.pBimAdmin.BimServiceController
{
    static class ServiceStatusExtensions
    {
    }
}
