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
    }
}
