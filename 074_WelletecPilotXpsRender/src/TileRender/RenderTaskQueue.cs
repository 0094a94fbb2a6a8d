/*
 * Runs submitted functions one after another by chaining each onto the previous task. Queued work
 * therefore never overlaps and runs in submission order.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.XpsRender.TileRender
{
    // https://devblogs.microsoft.com/pfxteam/building-async-coordination-primitives-part-6-asynclock/
    public class RenderTaskQueue<T>
    {
        private readonly object _locker = new object();
        /// <summary>
        /// Starts as a task yielding default(T), so the first Enqueue has something to chain onto.
        /// </summary>
        private Task<T> _currentTask = Task.Factory.StartNew(() => default(T));

        public Task<T> Enqueue(Func<T> func, CancellationToken ct)
        {
            lock (_locker)
            {
                // The lock makes reading and replacing the tail one step. Cancellation is checked
                // only when the work is about to start. A cancelled entry yields default(T), and
                // ContinueWith's default options still run later entries after a cancelled or
                // faulted one.
                return _currentTask = _currentTask.ContinueWith(t =>
                {
                    if (ct.IsCancellationRequested)
                    {
                        return default(T);
                    }

                    return func();
                });
            }
        }
    }
}
