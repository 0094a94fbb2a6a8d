/*
 * Declares an internal class that has no members.
 */
namespace Welletec.Pilot.BimServer.pBimAdmin
{
    class CommandSender
    {
    }
}
