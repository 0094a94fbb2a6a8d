/*
 * Callbacks for viewpoint events: a change of the viewpoints parent, loading, a change that passes
 * both the new and the old item, deletion, and selection by id.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Viewpoints
{
    public interface IViewpointsServiceListener
    {
        void OnViewpointsParentChanged(IDataObject viewpointsParent);
        void OnViewpointLoaded(IViewpointItem viewpoint);
        void OnViewpointChanged(IViewpointItem actualViewpoint, IViewpointItem oldViewpoint);
        void OnViewpointDeleted(IViewpointItem viewpoint);
        void OnViewpointIsSelected(Guid id);
    }
}
