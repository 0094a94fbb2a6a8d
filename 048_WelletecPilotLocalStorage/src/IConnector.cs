/*
 * A contract for controlling a connection: connect, disconnect, and break or restore it.
 */
namespace Welletec.Pilot.LocalStorage
{
    interface IConnector
    {
        void Connect();
        void Disconnect();
        void BreakConnection();
        void RestoreConnection();
    }
}
