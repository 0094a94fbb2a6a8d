/*
 * Extension helpers that subscribe a view model to dispatcher shutdown, application session ending
 * or system power-mode changes. The target is held only through a WeakReference, so the long-lived
 * event source does not keep it alive. When an event fires, each handler calls the subscription
 * with the target if it is still alive, and otherwise removes itself from the event.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Welletec.Pilot.Theme.Tools
{
    public static class WeakEvents
    {
        // Subscribing to dispatcher shutdown in MVVM viewmodel
        public static void SubscribeShutdownStarted<T>(this Dispatcher dispatcher, T target,
            Action<T> subscription) where T : class
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (subscription == null)
                throw new ArgumentNullException("subscription");

            // Only the weak reference is captured for the target. The subscription delegate is
            // captured strongly, so if it closes over the target, the target stays reachable from
            // the event source.
            var reference = new WeakReference(target);
            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            SessionEndingCancelEventHandler sessionEndingHandler = null;
            sessionEndingHandler = (o, e) =>
            {
                var hostedViewModel = reference.Target as T;
                if (hostedViewModel != null) 
                    subscription(hostedViewModel);
                else if (Application.Current != null)
                    Application.Current.SessionEnding -= sessionEndingHandler;
            };

            EventHandler handler = null;
            handler = (o, e) =>
            {
                var hostedViewModel = reference.Target as T;
                if (hostedViewModel != null) 
                    subscription(hostedViewModel);
                else
                    dispatcher.ShutdownStarted -= handler;
            };

            // The subscription can run for both session ending and shutdown, so it may be called
            // twice. Without Application.Current, only ShutdownStarted is hooked.
            dispatcher.ShutdownStarted += handler;
            if (Application.Current != null)
                Application.Current.SessionEnding += sessionEndingHandler;
        }

        // Subscribing to static system event in MVVM viewmodel
        public static void SubscribePowerModeChanged<T>(T target,
            Action<T, PowerModeChangedEventArgs> subscription) where T : class
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (subscription == null)
                throw new ArgumentNullException("subscription");

            var reference = new WeakReference(target);
            PowerModeChangedEventHandler handler = null;
            handler = (o, e) =>
            {
                var hostedViewModel = reference.Target as T;
                if (hostedViewModel != null) 
                    subscription(hostedViewModel, e);
                else
                    SystemEvents.PowerModeChanged -= handler;
            };

            // SystemEvents.PowerModeChanged is static, so a handler holding the target strongly
            // would keep it alive for the rest of the process.
            SystemEvents.PowerModeChanged += handler;
        }
    }
}
