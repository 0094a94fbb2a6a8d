/*
 * Runs a delegate under a read or write lock and releases the lock in finally, so an exception
 * from the delegate still frees it. The lock is entered before try, so a failed enter does not
 * attempt an exit.
 */
using System;
using System.Threading;

namespace Welletec.Pilot.Common.Extensions
{
    public static class ReaderWriterLockSlimExtensions
    {
        public static T SafeRead<T>(this ReaderWriterLockSlim locker, Func<T> func)
        {
            locker.EnterReadLock();

            try
            {
                return func();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public static void SafeWrite(this ReaderWriterLockSlim locker, Action action)
        {
            locker.EnterWriteLock();

            try
            {
                action();
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
    }
}
