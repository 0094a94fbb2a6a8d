/*
 * Base class for weak event managers of static events that have no source. One manager per
 * subclass type is created lazily and registered with WPF. Listeners are added under a null
 * source, and subclasses only attach and detach Handler on the real event.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.EventListeners
{
    abstract class WeakEventManagerBase<TManager> : WeakEventManager where TManager : WeakEventManagerBase<TManager>, new()
    {
        protected abstract void StartListening();
        protected abstract void StopListening();

        public static void AddListener(IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(null, listener);
        }

        public static void RemoveListener(IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(null, listener);
        }

        /// <summary>
        /// Creates and registers the manager on first use, so later calls find the same instance.
        /// </summary>
        private static TManager CurrentManager
        {
            get
            {
                Type managerType = typeof (TManager);
                var manager = (TManager)GetCurrentManager(managerType);

                if (manager == null)
                {
                    manager = new TManager();
                    SetCurrentManager(managerType, manager);
                }
                
                return manager;
            }
        }

        /// <summary>
        /// The source is always null for these managers, so it is ignored here and in
        /// StopListening.
        /// </summary>
        protected sealed override void StartListening(object source)
        {
            StartListening();
        }

        protected sealed override void StopListening(object source)
        {
            StopListening();
        }

        /// <summary>
        /// Relays the event to every listener registered under the null source.
        /// </summary>
        protected void Handler(object sender, EventArgs e)
        {
            DeliverEvent(null, e);
        }
    }
}
