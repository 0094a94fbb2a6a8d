/*
 * Saves and restores the visibility of tree nodes and model parts. Each getter returns the same
 * shape its setter takes, so a captured state can be replayed later. The model part setter returns
 * a Task, which must complete before the new state can be relied on.
 */
using Welletec.Pilot.BimUtils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree
{
    public interface INodesVisibilityStateOwner
    {
        bool ShouldDimHiddenNodes { get; set; }

        List<ModelPartNodesVisibilityState> GetNodesVisibilityStates();

        List<(Guid modelPartId, bool state)> GetModelPartsStates();

        void SetNodesVisibility(List<ModelPartNodesVisibilityState> states);

        Task SetModelPartsStates(List<(Guid modelPartId, bool state)> states);

        void IsolateSelectedNodes();

        void ResetHiddenNodes();
    }
}
