/*
 * Returns a scheduler for the current synchronization context when one exists, otherwise the
 * scheduler currently running tasks.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.VirtualFileSystem.Utils
{
    public static class TaskEx
    {
        public static TaskScheduler CurrentSyncronizationContextScheduler()
        {
            return SynchronizationContext.Current == null ? TaskScheduler.Current : TaskScheduler.FromCurrentSynchronizationContext();

        }
    }
}
