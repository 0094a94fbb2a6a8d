/*
 * Dispatcher wrapper: BeginInvoke and Invoke each take an action, with or without a WPF
 * DispatcherPriority, and ThreadId reports the target thread's id.
 */
using System;
using System.Windows.Threading;

namespace Welletec.Pilot.Common
{
    public interface IContextThreadDispatcher
    {
        void BeginInvoke(Action action);
        void BeginInvoke(Action action, DispatcherPriority priority);
        void Invoke(Action action);
        void Invoke(Action action, DispatcherPriority priority);
        int ThreadId { get; }
    }
}
