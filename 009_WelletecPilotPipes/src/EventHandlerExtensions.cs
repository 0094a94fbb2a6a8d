/*
 * Raises an event only when it has subscribers, so callers can skip the null check.
 */
using System;

namespace Welletec.Pilot.Pipes
{
    internal static class EventHandlerExtensions
    {
        public static void SafeInvoke<T>(this EventHandler<T> @event, object sender, T eventArgs) where T : EventArgs
        {
            if (@event != null)
            {
                @event(sender, eventArgs);
            }
        }
    }
}
