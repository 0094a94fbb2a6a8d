/*
 * Picks a scheduler for continuations: the current synchronization context if there is one, since
 * FromCurrentSynchronizationContext throws without one, otherwise TaskScheduler.Current.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client
{
    public static class TaskEx
    {
        public static TaskScheduler CurrentSyncronizationContextScheduler()
        {
            return (SynchronizationContext.Current == null) ? TaskScheduler.Current : TaskScheduler.FromCurrentSynchronizationContext();
        }
    }
}
