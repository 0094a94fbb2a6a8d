/*
 * Internal contract with one callback: OnWrite takes no arguments, so any context it needs must be
 * held by the implementer.
 */
namespace Welletec.Pilot.Client.PilotStorage
{
    internal interface IVirtualDriveListener
    {
        void OnWrite();
    }
}
