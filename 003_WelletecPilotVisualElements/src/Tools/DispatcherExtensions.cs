using System;
using System.Windows.Threading;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Queues the action on the dispatcher at the given priority and returns at once.
        /// </summary>
        public static DispatcherOperation RunAsync(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            return dispatcher.BeginInvoke(action, priority);
        }

        /// <summary>
        /// Runs the action on the dispatcher's thread and returns when it has run: at once when
        /// called on that thread, else through Invoke at the given priority.
        /// </summary>
        public static void RunSync(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action, priority);
        }
    }
}
