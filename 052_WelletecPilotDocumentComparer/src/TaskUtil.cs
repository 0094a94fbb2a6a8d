/*
 * Runs delegates on new single-threaded apartment threads, which WPF objects require. StartSTATask
 * returns a Task that completes or faults with the delegate's outcome, and DoInSTATask blocks the
 * caller and rethrows the delegate's exception, running inline when the caller is already STA.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.DocumentComparer
{
    static class TaskUtil
    {
        public static Task StartSTATask(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    // TaskCompletionSource<object> serves as a plain completion signal, so any
                    // object works as the result.
                    tcs.SetResult(new object());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }
        
        public static void DoInSTATask(Action action)
        {
            // On a thread that is already STA the delegate runs directly and its exceptions
            // propagate as usual.
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                Exception error = null;
                var t = new Thread(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }) {IsBackground = true};
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                // Waits at most 300000 ms. If the delegate is still running after that, the method
                // returns without an error, and because the thread is a background thread it will
                // not keep the process alive.
                t.Join(300000);
                if (error != null)
                    ExceptionDispatchInfo.Capture(error).Throw();
            }
            else
            {
                action();
            }
        }
    }
}
