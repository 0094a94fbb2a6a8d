/*
 * Maps each Guid by hash onto one of a fixed pool of async locks, so equal ids serialize while
 * different ids may sometimes share a lock.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Common.Utils
{
    public class AsyncLockSet
    {
        private readonly AsyncLock[] _locks = InitLocks();

        public Task<IDisposable> LockAsync(Guid id)
        {
            // The uint cast keeps negative hash codes from producing a negative index.
            var index = (uint)id.GetHashCode() % _locks.Length;
            var l = _locks[index];
            return l.LockAsync();
        }

        private static AsyncLock[] InitLocks()
        {
            // Never fewer than 32 locks; for example, 8 processors give 64.
            var count = Math.Max(Environment.ProcessorCount * 8, 32);
            var result = new AsyncLock[count];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = new AsyncLock();
            }
            return result;
        }
    }
}
