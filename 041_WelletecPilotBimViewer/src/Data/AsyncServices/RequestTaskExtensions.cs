/*
 * Extension helpers for cancellation, delay, timeout and polling. The RunAsyncWithCancel overloads
 * move work onto a thread-pool worker. They register token cancellation to abort that worker and
 * turn the resulting ThreadAbortException into OperationCanceledException. WithDelay and
 * WithTimeout wrap a task that is already running. RunAsyncWithTimeout races a RunAsyncWithCancel
 * call against a delay, and WaitWhile and WaitUntil poll a condition on a worker until it flips or
 * a timeout elapses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Data.AsyncServices
{
    internal static class RequestTaskExtensions
    {
        /// <summary>
        /// Task.Run also receives the token, so a token that is already cancelled stops the
        /// function from starting at all.
        /// </summary>
        public static async Task<T> RunAsyncWithCancel<T>(this CancellationToken token, Func<T> function)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Thread.CurrentThread is read inside the lambda, so the callback targets the
                    // pool worker that runs the function. Disposing the registration when the
                    // function returns stops a later cancellation from aborting that thread.
                    using (token.Register(Thread.CurrentThread.Abort))
                    {
                        return function.Invoke();
                    }
                }
                catch (ThreadAbortException)
                {
                    throw new OperationCanceledException();
                }
            }, token);
        }

        /// <summary>
        /// The lambda hands back the source task itself. Task.Run's Func&lt;Task&lt;T&gt;&gt;
        /// overload unwraps it, so awaiting this method yields the source task's result or
        /// exception.
        /// </summary>
        public static async Task<T> RunAsyncWithCancel<T>(this CancellationToken token, Task<T> task)
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (token.Register(Thread.CurrentThread.Abort))
                    {
                        return task;
                    }
                }
                catch (ThreadAbortException)
                {
                    throw new OperationCanceledException();
                }
            }, token);
        }

        public static async Task RunAsyncWithCancel(this CancellationToken token, Action action)
        {
            await Task.Run(() =>
            {
                try
                {
                    using (token.Register(Thread.CurrentThread.Abort))
                    {
                        action.Invoke();
                    }
                }
                catch (ThreadAbortException)
                {
                    throw new OperationCanceledException();
                }
            }, token);
        }

        /// <summary>
        /// The async lambda awaits the source task inside the registration scope, and Task.Run
        /// unwraps it, so failures of the source task reach the caller.
        /// </summary>
        public static async Task RunAsyncWithCancel(this CancellationToken token, Task task)
        {
            await Task.Run(async () =>
            {
                try
                {
                    using (token.Register(Thread.CurrentThread.Abort))
                    {
                        await task;
                    }
                }
                catch (ThreadAbortException)
                {
                    throw new OperationCanceledException();
                }
            }, token);
        }



        /// <summary> Adds delay to source task </summary>
        /// <typeparam name="T">Result task result</typeparam>
        /// <param name="task">Source task</param>
        /// <param name="timeSpan">Delay value</param>
        /// <returns>Source task result</returns>
        public static async Task<T> WithDelay<T>(this Task<T> task, TimeSpan timeSpan)
        {
            // The source task is already running, so the total wait is the longer of the two. With
            // a 2 s delay, a task that finishes in 0.5 s returns after about 2 s, and one that
            // finishes in 3 s returns after about 3 s.
            await Task.Delay(timeSpan);
            return await task;
        }

        /// <summary> Adds delay to source task </summary>
        /// <param name="task">Source task</param>
        /// <param name="timeSpan">Delay value</param>
        /// <returns>Task without result</returns>
        public static async Task WithDelay(this Task task, TimeSpan timeSpan)
        {
            await Task.Delay(timeSpan);
            await task;
        }

        /// <summary> Adds restriction for timeout for source task </summary>
        /// <typeparam name="T">Result task result</typeparam>
        /// <param name="task">Source task</param>
        /// <param name="timeSpan">Timeout value</param>
        /// <returns>Source task result</returns>
        public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeSpan)
        {
            // The source cancels itself after timeSpan, so the infinite delay bound to its token
            // completes (as cancelled) exactly when the timeout elapses.
            using (var cts = new CancellationTokenSource(timeSpan))
            {
                var timeoutTask = Task.Delay(Timeout.InfiniteTimeSpan, cts.Token);
                // WhenAny does not throw for the cancelled delay; winning the race only signals
                // the timeout. The source task is not cancelled and keeps running after
                // TimeoutException.
                if (await Task.WhenAny(task, timeoutTask) == timeoutTask)
                {
                    throw new TimeoutException();
                }
                return await task;
            }
        }

        public static async Task<T> RunAsyncWithTimeout<T>(this CancellationToken token, Func<T> function, TimeSpan timeout)
        {            
            using (var timeoutCancellation = new CancellationTokenSource())
            using (var combinedCancellation = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCancellation.Token))
            {
                // A cancellation by the caller faults this task, which then wins the race and
                // rethrows on the await below.
                var originalTask = token.RunAsyncWithCancel(function);
                var delayTask = Task.Delay(timeout, timeoutCancellation.Token);
                var completedTask = await Task.WhenAny(originalTask, delayTask);
                // Stops the delay's timer in both outcomes so it does not outlive the race.
                timeoutCancellation.Cancel();

                if (completedTask == originalTask)
                {
                    return await originalTask;
                }
                throw new TimeoutException();
            }
        }

        /// <summary> Wait while condition will be true </summary>
        /// <param name="condition">Expression to wait</param>
        /// <param name="frequency">How often check condition</param>
        /// <param name="timeout">After which time we return a timeout exception</param>
        public static async Task WaitWhile(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            // The condition is polled on a worker every frequency milliseconds. With the default
            // 25 ms and a 1000 ms timeout, it is checked about 40 times before TimeoutException.
            var waitTask = Task.Run(async () =>
            {
                while (condition()) await Task.Delay(frequency);
            });

            // The default timeout of -1 makes Task.Delay infinite, so the method waits until the
            // condition turns false. After a timeout, the polling task keeps running.
            if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
                throw new TimeoutException();
        }

        /// <summary> Wait while condition will be false </summary>
        /// <param name="condition">Expression to wait</param>
        /// <param name="frequency">How often check condition</param>
        /// <param name="timeout">After which time we return  with false value</param>
        public static async Task<bool> WaitUntil(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            var waitTast = Task.Run(async () =>
            {
                while (!condition()) await Task.Delay(frequency);
            });

            // Same polling with the condition negated. A timeout is reported as false instead of
            // an exception, and -1 again waits indefinitely.
            if (waitTast != await Task.WhenAny(waitTast, Task.Delay(timeout)))
                return false;
            return true;
        }
    }

}
