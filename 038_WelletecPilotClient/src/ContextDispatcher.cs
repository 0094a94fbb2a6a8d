/*
 * Adapts a WPF Dispatcher to IContextThreadDispatcher, so core code can run actions on the
 * dispatcher's thread without using WPF types. Integer priorities are cast directly to
 * DispatcherPriority, so callers pass numbers that match that enum's values.
 */
namespace Welletec.Pilot.Client
{
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.Common;

    /// <summary>
    /// Forwards work to a WPF dispatcher; BeginInvoke doesn't wait, so the caller never blocks on
    /// the UI thread.
    /// </summary>
    public class ContextDispatcher : IContextThreadDispatcher
    {
        private readonly Dispatcher _dispatcher;

        public ContextDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void BeginInvoke(System.Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public void BeginInvoke(System.Action action, int priority)
        {
            _dispatcher.BeginInvoke(action, (DispatcherPriority)priority);
        }

        public void Invoke(System.Action action)
        {
            // Blocks the caller until the action has run on the dispatcher thread.
            _dispatcher.Invoke(action);
        }

        public void Invoke(System.Action action, int priority)
        {
            _dispatcher.Invoke(action, (DispatcherPriority)priority);
        }

        public Task<T> InvokeAsync<T>(System.Func<T> func, int priority)
        {
            // The returned task completes with the func's result once the dispatcher has run it.
            return _dispatcher.InvokeAsync(func, (DispatcherPriority)priority).Task;
        }

        /// <summary>
        /// Identifies the thread that owns the dispatcher and runs every action passed here.
        /// </summary>
        public int ThreadId => _dispatcher.Thread.ManagedThreadId;
    }
}
