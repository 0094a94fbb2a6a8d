/*
 * Weak listener for per-frame rendering events; it forwards each one to the handler it was given.
 */
using System.Windows.Media;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.EventListeners
{
    class RenderingEventListener : WeakEventListener<RenderingEventManager, RenderingEventArgs>
    {
        public RenderingEventListener(System.EventHandler<RenderingEventArgs> handler) : base(handler) {}

    }
}
