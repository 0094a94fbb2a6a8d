/*
 * Weak event manager that hooks CompositionTarget.Rendering while it has listeners and relays each
 * frame to them without holding them strongly.
 */
using System.Windows.Media;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.EventListeners
{
    class RenderingEventManager : WeakEventManagerBase<RenderingEventManager>
    {
        protected override void StartListening()
        {
            CompositionTarget.Rendering += Handler;
        }

        protected override void StopListening()
        {
            CompositionTarget.Rendering -= Handler;
        }
    }
}
