/*
 * Runs every action at once on the calling thread and ignores priority, so even BeginInvoke has
 * finished the work before it returns. ThreadId always equals the id of whichever thread reads it.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    public class DummyDispatcher : IContextThreadDispatcher
    {
        public void BeginInvoke(Action action)
        {
            action.Invoke();
        }

        public void BeginInvoke(Action action, DispatcherPriority priority)
        {
            action.Invoke();
        }

        public void Invoke(Action action)
        {
            action.Invoke();
        }

        public void Invoke(Action action, DispatcherPriority priority)
        {
            action.Invoke();
        }

        public int ThreadId => Thread.CurrentThread.ManagedThreadId;
    }
}
