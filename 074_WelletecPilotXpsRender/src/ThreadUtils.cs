/*
 * Runs an action on an STA thread and waits for it to finish: inline when the caller is already
 * STA, otherwise on a new background STA thread that is joined before returning.
 */
using System;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.XpsRender
{
    #region ThreadUtils

    public class ThreadUtils
    {
        public static void DoInSTAThread(Action action)
        {
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        // Exceptions on the spawned thread are discarded, while on the inline path
                        // they reach the caller.
                        action();
                    }
                    catch (Exception)
                    {
                    }
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
            else
            {
                action();
            }
        }
    }

    #endregion
}
