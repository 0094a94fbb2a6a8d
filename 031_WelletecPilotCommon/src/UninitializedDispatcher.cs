/*
 * Dispatcher that refuses all work: every invoke method throws InvalidOperationException, and
 * ThreadId is -1, which no managed thread has, so it matches no real thread.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Just a placeholder
    /// </summary>
    public class UninitializedDispatcher : IContextThreadDispatcher
    {
        public void BeginInvoke(Action action) => throw new InvalidOperationException();
        public void BeginInvoke(Action action, int priority) => throw new InvalidOperationException();
        public void Invoke(Action action) => throw new InvalidOperationException();
        public void Invoke(Action action, int priority) => throw new InvalidOperationException();
        public Task<T> InvokeAsync<T>(Func<T> func, int priority) => throw new InvalidOperationException();
        public int ThreadId => -1;
    }
}
