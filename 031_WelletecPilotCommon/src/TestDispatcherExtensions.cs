/*
 * Test helpers that block the calling thread while a TestDispatcher works. WaitOn calls
 * DispatchAll about every 5 ms until the task completes, and WaitForActionOnUiThread passes an
 * action to the dispatcher's Invoke and waits on an event that is set when the action finishes.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Common
{
    public static class TestDispatcherExtensions
    {
        public static void WaitOn(this Task task, TestDispatcher dispatcher)
        {
            while (!task.IsCompleted)
            {
                dispatcher.DispatchAll();
                Thread.Sleep(5);
            }
        }

        public static void WaitForActionOnUiThread(this TestDispatcher dispatcher, System.Action a)
        {
            using (var ev = new AutoResetEvent(false))
            {
                dispatcher.Invoke(() =>
                {
                    try
                    {
                        a();
                    }
                    finally
                    {
                        // Set in finally so the wait below ends even when the action throws.
                        ev.Set();
                    }
                });
                while (!ev.WaitOne(1))
                    Thread.Sleep(10);
            }
        }
    }
}
