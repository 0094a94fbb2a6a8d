/*
 * Observer pattern for external task updates: observers subscribe to a disposable observable,
 * which notifies them asynchronously with the updated task.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Transport;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.ExternalTasks.Sequence
{
    public interface IExternalTaskUpdateObserver
    {
        Task TaskUpdatedAsync(INExternalTask externalTask);
    }

    public interface IExternalTaskUpdaterObservable: IDisposable
    {
        void SubscribeObserver(IExternalTaskUpdateObserver observer);

        Task NotifyObserversAsync(INExternalTask externalTask);
    }
}
