/*
 * Runs an action on an STA thread, inline if the caller is already STA, otherwise on a new
 * background STA thread.
 */
using System;
using System.Threading;

namespace Welletec.Pilot.Common.Utils
{
    internal class ThreadUtils
    {
        public static void DoInSTAThread(Action action)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                action();
            else
            {
                var main = new Thread(() => action());
                main.IsBackground = true;
                main.SetApartmentState(ApartmentState.STA);
                main.Start();
                // Waits at most five minutes, then returns even if the action is still running.
                main.Join(300000);
            }
        }
    }
}
