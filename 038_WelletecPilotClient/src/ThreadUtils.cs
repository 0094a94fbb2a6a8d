/*
 * Runs an action on a single-threaded apartment thread. If the caller is already STA the action
 * runs directly; otherwise a new background STA thread runs it, and the caller blocks until that
 * thread ends.
 */
using System;
using System.Threading;

namespace Welletec.Pilot.Client
{
    class ThreadUtils
    {
        public static void DoInSTAThread(Action action)
        {
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                // As a background thread, it does not keep the process alive on its own.
                var thread = new Thread(() => action.Invoke()) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
            else
            {
                action.Invoke();
            }
        }
    }
}
