/*
 * View model of the render viewer. It exposes the controller and pushes updates of visibility,
 * dimming, selection and color for batches of nodes. It can also cancel a model part move and
 * report which part is moving. Listeners subscribe to DisplaySettingsChanged.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Adapters;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public interface IRenderViewerViewModel
    {
        event EventHandler DisplaySettingsChanged;

        RenderViewerController Controller { get; }

        void UpdateObjectsVisibility(IReadOnlyCollection<IfcNodeId> nodes, bool visibility);

        void UpdateObjectsDimState(IReadOnlyCollection<IfcNodeId> nodes, bool dim);

        /// <summary>
        /// Takes the nodes to select and the nodes to unselect in one call.
        /// </summary>
        void UpdateObjectsSelection(IReadOnlyCollection<IfcNodeId> nodesToSelect, IReadOnlyCollection<IfcNodeId> nodesToUnselect);

        /// <summary>
        /// Colors are updated from the added, deleted and modified node collections together, with
        /// one dim flag for all of them.
        /// </summary>
        void UpdateObjectsColor(IReadOnlyCollection<IfcNode> addedNodes, IReadOnlyCollection<IfcNode> deletedNodes, IReadOnlyCollection<IfcNode> modifiedNodes, bool dim);
        void CancelMoveModelPart();
        /// <summary>
        /// The id of the model part being moved is a Guid.
        /// </summary>
        System.Guid MovingModelPartId { get; }
    }
}
