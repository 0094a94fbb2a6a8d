/*
 * Pairs changeset identities with completion sources so a caller can wait for the server's answer
 * to a change. WaitAsync registers an identity, Set completes or faults it, and Get hands out its
 * task; entries stay in the dictionary after they complete.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.BimServer.Process.Data
{
    class TasksWaiter
    {
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource> _waitingTcs = new ConcurrentDictionary<Guid, TaskCompletionSource>();
        public Task WaitAsync(Guid guid)
        {
            var tcs = new TaskCompletionSource();
            // GetOrAdd keeps the first source if the guid is already registered, and the task
            // of that stored source is returned.
            return _waitingTcs.GetOrAdd(guid, tcs).Task;
        }


        public void Set(Guid guid, ProtoExceptionInfo exception = null)
        {
            // Set for an identity that was never registered does nothing.
            if (_waitingTcs.TryGetValue(guid, out TaskCompletionSource tcs))
            {
                if (exception == null)
                {
                    tcs.SetResult();
                }
                else
                {
                    tcs.SetException(ProtoExceptionInfo.Deserialize(exception));
                }
            }
        }

        public Task Get(Guid guid)
        {
            if (!_waitingTcs.TryGetValue(guid, out TaskCompletionSource tcs))
            {
                // Unregistered identities give a faulted task, so awaiting callers fail rather
                // than wait forever.
                return Task.FromException(new Exception($"changeset {guid} not found, cannot return task"));
            }

            return tcs.Task;
        }
    }
}
