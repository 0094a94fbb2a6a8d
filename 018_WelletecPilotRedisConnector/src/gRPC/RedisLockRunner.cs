/*
 * Runs an async action while holding a Redis lock from RedisDistributedLock, making a bounded
 * number of acquire attempts separated by a fixed delay. RunAsync acquires the lock once with the
 * TTL and never extends it. RunWithAutoRenewAsync extends the lock every third of the TTL in a
 * background loop and cancels the action if an extension fails. The generic overloads capture the
 * action's result in a closure and delegate to the void versions. The public auto-renew overload
 * delegates to an internal one that also hands the lock value to the action, and release failures
 * are logged rather than thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC
{
    /// <summary>
    /// Groups the TTL, retry count and retry delay. The Run methods here take these three values as
    /// separate arguments instead.
    /// </summary>
    public sealed class RedisLockOptions
    {
        public TimeSpan LockTtl { get; set; }
        public int LockRetryCount { get; set; }
        public int LockRetryDelayMs { get; set; }
    }

    public static class RedisLockRunner
    {
        private static readonly IRedisLogger Logger = RedisLogger.GetLogger();

        public static async Task RunAsync(
            IDatabase database,
            string lockKey,
            TimeSpan lockTtl,
            int retryCount,
            int retryDelayMs,
            Func<CancellationToken, Task> action,
            CancellationToken cancellationToken = default)
        {
            // The TTL must be positive, the key non-blank, retryCount at least 1 and the delay
            // zero or more, all before any Redis call.
            ValidateArguments(database, lockKey, lockTtl, retryCount, retryDelayMs, action);

            // With retryCount 3 and a 200 ms delay, there are up to three acquire attempts. Each
            // failed attempt, the last included, waits 200 ms, so about 600 ms passes before the
            // TimeoutException.
            for (var attempt = 0; attempt < retryCount; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var redisLock = new RedisDistributedLock(database, lockKey);
                if (await redisLock.TryAcquireAsync(lockTtl))
                {
                    try
                    {
                        // Checking again after acquisition means a cancellation that arrived
                        // during the acquire stops the run before the action starts, and the
                        // finally block still releases the lock.
                        cancellationToken.ThrowIfCancellationRequested();
                        // An exception from the action leaves the loop after the release. Only
                        // acquisition is retried, never the action.
                        await action(cancellationToken);
                        return;
                    }
                    finally
                    {
                        await ReleaseSafelyAsync(redisLock, lockKey);
                    }
                }

                // If cancellation is requested during the wait, Task.Delay throws and no further
                // attempts are made.
                await Task.Delay(retryDelayMs, cancellationToken);
            }

            throw new TimeoutException("Failed to acquire redis lock: " + lockKey);
        }

        public static async Task RunWithAutoRenewAsync(
            IDatabase database,
            string lockKey,
            TimeSpan lockTtl,
            int retryCount,
            int retryDelayMs,
            Func<CancellationToken, Task> action,
            CancellationToken cancellationToken = default)
        {
            ValidateArguments(database, lockKey, lockTtl, retryCount, retryDelayMs, action);

            // Adapts the action to the internal overload by ignoring the lock value it receives.
            await RunWithAutoRenewAsync(
                database,
                lockKey,
                lockTtl,
                retryCount,
                retryDelayMs,
                (_, operationToken) => action(operationToken),
                cancellationToken);
        }

        internal static async Task RunWithAutoRenewAsync(
            IDatabase database,
            string lockKey,
            TimeSpan lockTtl,
            int retryCount,
            int retryDelayMs,
            Func<string, CancellationToken, Task> action,
            CancellationToken cancellationToken = default)
        {
            ValidateArguments(database, lockKey, lockTtl, retryCount, retryDelayMs, action);

            for (var attempt = 0; attempt < retryCount; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var redisLock = new RedisDistributedLock(database, lockKey);
                if (!await redisLock.TryAcquireAsync(lockTtl))
                {
                    await Task.Delay(retryDelayMs, cancellationToken);
                    continue;
                }

                // The action's token is linked to the caller's token, so both caller cancellation
                // and renewal failure stop the action. Renewal has its own source, so only this
                // method can stop it.
                using var actionCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                using var stopRenewalCts = new CancellationTokenSource();
                // Renewal starts before the action and runs alongside it until stopped or until an
                // extension fails.
                var renewalTask = RenewLockAsync(redisLock, lockTtl, stopRenewalCts.Token);
                try
                {
                    actionCts.Token.ThrowIfCancellationRequested();
                    var actionTask = action(redisLock.Value, actionCts.Token);
                    // RenewLockAsync only ends when its token is cancelled or an extension fails.
                    // So if it finishes first while no stop was requested, it has faulted because
                    // ownership was lost.
                    var completedTask = await Task.WhenAny(actionTask, renewalTask);
                    if (completedTask == renewalTask && !stopRenewalCts.IsCancellationRequested)
                    {
                        // Asks the action to stop. The await below then rethrows the renewal
                        // failure into the catch block.
                        actionCts.Cancel();
                        try
                        {
                            await renewalTask;
                        }
                        catch
                        {
                            try
                            {
                                // Waits for the action to actually finish so it does not keep
                                // running unobserved after this method exits. Its own exception,
                                // including a cancellation caused by actionCts, is discarded.
                                await actionTask;
                            }
                            catch
                            {
                                // The renewal failure is the more specific ownership error.
                            }

                            throw;
                        }
                    }

                    // An exception from the action propagates from here, and the finally block
                    // then stops renewal and releases the lock.
                    await actionTask;
                    // The action succeeded, so renewal is stopped. A renewal failure that raced
                    // with completion is logged rather than thrown, because the protected work has
                    // already finished.
                    stopRenewalCts.Cancel();

                    try
                    {
                        await renewalTask;
                    }
                    catch (OperationCanceledException) when (stopRenewalCts.IsCancellationRequested)
                    {
                        // Expected after the protected action has completed successfully.
                    }
                    catch (Exception ex)
                    {
                        LogCleanupFailure("Redis lock renewal failed after the protected action completed: " + lockKey, ex);
                    }

                    return;
                }
                finally
                {
                    // This runs on every exit path. Cancelling twice does nothing extra, and
                    // re-awaiting a finished renewal task only rethrows its stored outcome, which
                    // is swallowed here. Waiting for renewal to end first means no extension can
                    // follow the release.
                    stopRenewalCts.Cancel();
                    try
                    {
                        await renewalTask;
                    }
                    catch (OperationCanceledException)
                    {
                        // Expected when the protected action finished first.
                    }
                    catch
                    {
                        // The protected action has already completed or failed; renewal
                        // failure has been handled above.
                    }

                    await ReleaseSafelyAsync(redisLock, lockKey);
                }
            }

            throw new TimeoutException("Failed to acquire redis lock: " + lockKey);
        }

        public static async Task<T> RunAsync<T>(
            IDatabase database,
            string lockKey,
            TimeSpan lockTtl,
            int retryCount,
            int retryDelayMs,
            Func<CancellationToken, Task<T>> action,
            CancellationToken cancellationToken = default)
        {
            // Only null checks happen here, and the delegated call performs the full validation.
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The result is assigned only when the action succeeds. If anything fails, the
            // delegated call throws, so default(T) is never returned from a failed run.
            var result = default(T);
            await RunAsync(database, lockKey, lockTtl, retryCount, retryDelayMs, async operationToken =>
            {
                result = await action(operationToken);
            }, cancellationToken);

            return result;
        }

        public static async Task<T> RunWithAutoRenewAsync<T>(
            IDatabase database,
            string lockKey,
            TimeSpan lockTtl,
            int retryCount,
            int retryDelayMs,
            Func<CancellationToken, Task<T>> action,
            CancellationToken cancellationToken = default)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var result = default(T);
            // This resolves to the public auto-renew overload, which wraps the lambda again before
            // the internal loop runs it.
            await RunWithAutoRenewAsync(database, lockKey, lockTtl, retryCount, retryDelayMs, async operationToken =>
            {
                result = await action(operationToken);
            }, cancellationToken);

            return result;
        }

        internal static async Task<T> RunWithAutoRenewAsync<T>(
            IDatabase database,
            string lockKey,
            TimeSpan lockTtl,
            int retryCount,
            int retryDelayMs,
            Func<string, CancellationToken, Task<T>> action,
            CancellationToken cancellationToken = default)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var result = default(T);
            // This lambda has two parameters, so it binds to the internal overload and passes
            // through the lock value that the action receives.
            await RunWithAutoRenewAsync(database, lockKey, lockTtl, retryCount, retryDelayMs, async (lockValue, operationToken) =>
            {
                result = await action(lockValue, operationToken);
            }, cancellationToken);

            return result;
        }

        private static async Task RenewLockAsync(RedisDistributedLock redisLock, TimeSpan lockTtl, CancellationToken cancellationToken)
        {
            // The interval is a third of the TTL with a 100 ms floor. A 30 s TTL renews every 10
            // s, while a 150 ms TTL would give 50 ms and is raised to 100 ms.
            var renewEvery = TimeSpan.FromTicks(Math.Max(TimeSpan.FromMilliseconds(100).Ticks, lockTtl.Ticks / 3));
            while (true)
            {
                // Cancelling the stop token makes this delay throw OperationCanceledException,
                // which is how the loop ends after a normal run.
                await Task.Delay(renewEvery, cancellationToken);
                // A false result ends the loop with this exception, and RunWithAutoRenewAsync
                // treats that as lost ownership.
                if (!await redisLock.ExtendAsync(lockTtl))
                {
                    throw new InvalidOperationException("Redis lock ownership was lost.");
                }
            }
        }

        private static void ValidateArguments(
            IDatabase database,
            string lockKey,
            TimeSpan lockTtl,
            int retryCount,
            int retryDelayMs,
            Delegate action)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (string.IsNullOrWhiteSpace(lockKey))
            {
                throw new ArgumentNullException(nameof(lockKey));
            }

            if (lockTtl <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(lockTtl));
            }

            if (retryCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(retryCount));
            }

            if (retryDelayMs < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(retryDelayMs));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
        }

        /// <summary>
        /// Release errors are logged and not thrown, so they cannot replace the action's exception
        /// or hide its result.
        /// </summary>
        private static async Task ReleaseSafelyAsync(RedisDistributedLock redisLock, string lockKey)
        {
            try
            {
                await redisLock.ReleaseAsync();
            }
            catch (Exception ex)
            {
                LogCleanupFailure("Failed to release Redis lock: " + lockKey, ex);
            }
        }

        private static void LogCleanupFailure(string message, Exception exception)
        {
            // Wraps the original exception in one whose message names the lock key before passing
            // it to the logger.
            Logger.Error(new InvalidOperationException(message, exception));
        }
    }
}
