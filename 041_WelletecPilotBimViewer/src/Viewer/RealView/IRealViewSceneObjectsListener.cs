/*
 * Callbacks from the scene: one for a selected object, given its uint id, an optional photo id and
 * a camera flag, and one for clearing the selection.
 */
using System;

namespace Welletec.Pilot.BimViewer.Viewer.RealView
{
    public interface IRealViewSceneObjectsListener
    {
        void OnSceneObjectSelected(uint objectId, Guid? photoId, bool setCamera);
        void OnSceneObjectUnselected();
    }
}
