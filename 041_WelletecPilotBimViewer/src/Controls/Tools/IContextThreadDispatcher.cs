/*
 * Wraps a dispatcher: BeginInvoke queues an action and Invoke runs it and waits, each with an
 * optional priority; ThreadId identifies the dispatcher's thread.
 */
using System.Windows.Threading;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    public interface IContextThreadDispatcher
    {
        void BeginInvoke(System.Action action);
        void BeginInvoke(System.Action action, DispatcherPriority priority);
        void Invoke(System.Action action);
        void Invoke(System.Action action, DispatcherPriority priority);

        int ThreadId { get; }
    }
}
