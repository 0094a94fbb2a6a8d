/*
 * Registers the listener that remote changeset events are delivered to.
 */
namespace Welletec.Pilot.BimServer.Process.ChangeProcessor
{
    internal interface IRemoteEventsApi
    {
        void SetEventsListener(IRemoteEventsListener remoteEventsListener);
    }
}
