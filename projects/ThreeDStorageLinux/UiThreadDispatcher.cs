using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // The client's UI thread (Avalonia's dispatcher) as the context dispatcher the tray controller
    // hands its changes to; made on the UI thread.
    internal class UiThreadDispatcher : IContextThreadDispatcher
    {
        public UiThreadDispatcher()
        {
            ThreadId = Environment.CurrentManagedThreadId;
        }

        public int ThreadId { get; }

        public void BeginInvoke(Action action) => Dispatcher.UIThread.Post(action);

        public void BeginInvoke(Action action, int priority) => Dispatcher.UIThread.Post(action);

        public void Invoke(Action action) => Dispatcher.UIThread.Invoke(action);

        public void Invoke(Action action, int priority) => Dispatcher.UIThread.Invoke(action);

        public Task<T> InvokeAsync<T>(Func<T> func, int priority) => Dispatcher.UIThread.InvokeAsync(func).GetTask();
    }
}
