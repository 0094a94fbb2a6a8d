/*
 * Contract for a remote-events listener that also starts its own subscription.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.ChangeProcessor
{
    internal interface IEventsChangesProcessor : IRemoteEventsListener
    {
        void StartListen();
    }


}
