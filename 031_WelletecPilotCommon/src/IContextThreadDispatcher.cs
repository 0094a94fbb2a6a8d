using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Runs work on the thread that owns the dispatcher; ThreadId identifies that thread. The
    /// priority is the numeric value of the caller's priority scale (for WPF, DispatcherPriority).
    /// </summary>
    public interface IContextThreadDispatcher
    {
        void BeginInvoke(Action action);
        void BeginInvoke(Action action, int priority);
        void Invoke(Action action);
        void Invoke(Action action, int priority);
        Task<T> InvokeAsync<T>(Func<T> func, int priority);
        int ThreadId { get; }
    }
}
