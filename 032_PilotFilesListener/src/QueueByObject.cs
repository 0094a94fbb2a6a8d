using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace PilotFilesListener
{
    /// <summary>
    /// Runs actions for the same object id one after another, in order, while actions for different
    /// ids run in parallel.
    /// </summary>
    internal class QueueByObject
    {
        private readonly ConcurrentDictionary<Guid, Task> _queue = new ConcurrentDictionary<Guid, Task>();
        private readonly object _sync = new object();

        public void Enqueue(Guid objId, Action action)
        {
            // A continuation runs even if the earlier task faulted, so one failed action does not
            // block later actions for the same object.
            Task task;
            lock (_sync)
            {
                task = _queue
                    .AddOrUpdate(objId, (id)                           => Task.Factory.StartNew(action), //Create new task for new obj if not added
                        (id, t) => t.ContinueWith(_ => action.Invoke())); //Enqueue task for new obj operation if obj already added
            }

            // The entry is removed only if it still holds this task. If a newer action was chained
            // meanwhile, the entry stays so that action stays in order.
            task.ContinueWith( // Remove object from Dictionary in end of last task execution
                t => { lock (_sync) _queue.RemoveByKeyValue(objId, task); });
        }
    }

    public static class ConcurrentDictionaryExtensions
    {
        /// <summary>
        /// Removes the pair only when both the key and the value match, through the dictionary's
        /// ICollection interface.
        /// </summary>
        public static void RemoveByKeyValue<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, TValue>>)dictionary).Remove(new System.Collections.Generic.KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
