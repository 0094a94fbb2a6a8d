/*
 * Contract for running actions on a dispatcher thread, either waiting or queued.
 */
using System;
using System.Windows.Threading;

namespace Welletec.Pilot.Common
{
    public interface IDispatcherHolder
    {
        void RunSync(Action action, DispatcherPriority priority = DispatcherPriority.Normal);
        void BeginInvoke(Action action);
    }
}
