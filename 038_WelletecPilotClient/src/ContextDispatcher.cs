namespace Welletec.Pilot.Client
{
    using System.Windows.Threading;
    using Welletec.Pilot.ClientCore;

    /// <summary>
    /// Forwards work to a WPF dispatcher without waiting, so the caller never blocks on the UI
    /// thread.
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
    }
}
