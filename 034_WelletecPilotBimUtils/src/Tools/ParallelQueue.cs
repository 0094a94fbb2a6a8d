/*
 * Runs actions in parallel across keys but one after another for the same key, by chaining each
 * new action onto the task still stored for that key. A finished chain removes its own entry and
 * errors go to the supplied handler. AfterAll waits until no chains remain, and Dispose cancels
 * the shared token.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimUtils.Tools
{
    public class ParallelQueue<T> : IDisposable
    {
        private readonly ConcurrentDictionary<T, Task> _queue = new ConcurrentDictionary<T, Task>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly Action<Exception> _handleError;

        public ParallelQueue(Action<Exception> handleError)
        {
            _handleError = handleError;
        }

        public Task Enqueue(T key, Action action)
        {
            Task newTask;
            lock (_queue)
            {
                newTask = _queue.AddOrUpdate(key,
                    (k) => Task.Run(action, _cts.Token),
                    (k, task) => task.ContinueWith(t => action(), _cts.Token));
            }

            // Removal matches both the key and this task, so if another action was chained on in
            // the meantime, the newer entry stays in place.
            newTask.ContinueWith(t => { lock (_queue) _queue.RemoveByKeyValue(key, newTask); });

            newTask.ContinueWith(t => _handleError.Invoke(t.Exception), _cts.Token, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Current);

            return newTask;
        }

        public async Task AfterAll()
        {
            // The loop repeats because actions enqueued during the wait add tasks that the earlier
            // snapshot of values did not include.
            while (_queue.Any())
                await Task.WhenAll(_queue.Values);
        }

        public void Dispose()
        {
            _cts.Cancel();
        }
    }

    static class ConcurrentDictionaryExtensions
    {
        public static void RemoveByKeyValue<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, TValue>>)dictionary).Remove(new System.Collections.Generic.KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
