/*
 * Adapts IContextThreadDispatcher calls to WPF's DispatcherPriority by casting the enum to the int
 * the dispatcher takes. It also adds InvokeAsync shortcuts that run at Normal priority.
 */
using System;
using Welletec.Pilot.Common;
using System.Threading.Tasks;
using System.Windows.Threading;


namespace Welletec.Pilot.ClientCore
{
    public static class ContextDispatcherExtensions
    {
        public static void BeginInvoke(this IContextThreadDispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            dispatcher.BeginInvoke(action, (int)priority);
        }

        public static void Invoke(this IContextThreadDispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            dispatcher.Invoke(action, (int)priority);
        }

        public static Task<T> InvokeAsync<T>(this IContextThreadDispatcher dispatcher, Func<T> func)
        {
            return dispatcher.InvokeAsync(func, (int)DispatcherPriority.Normal);
        }

        public static Task InvokeAsync(this IContextThreadDispatcher dispatcher, Action action)
        {
            // The action is wrapped in a function that returns true so the Func-based InvokeAsync
            // can run it; the resulting Task<bool> is handed back as a plain Task.
            return dispatcher.InvokeAsync(() =>
            {
                action();
                return true;
            });
        }
    }

}
