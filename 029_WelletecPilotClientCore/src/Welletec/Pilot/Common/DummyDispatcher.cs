/*
 * Implements IContextThreadDispatcher with no queue. Every BeginInvoke and Invoke runs the action
 * immediately on the calling thread and ignores priority, and ThreadId is whichever thread asks.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Welletec.Pilot.Common
{
    public class DummyDispatcher : IContextThreadDispatcher
    {
        public void BeginInvoke(Action action)
        {
            action();
        }

        public void BeginInvoke(Action action, DispatcherPriority priority)
        {
            action();
        }

        public void Invoke(Action action)
        {
            action();
        }

        public void Invoke(Action action, DispatcherPriority priority)
        {
            action();
        }

        public int ThreadId => Thread.CurrentThread.ManagedThreadId;
    }
}
