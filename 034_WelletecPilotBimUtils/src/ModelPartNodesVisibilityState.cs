using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The nodes of one model part that the user hid, and the children shown again under hidden
    /// nodes.
    /// </summary>
    public class ModelPartNodesVisibilityState
    {
        public ModelPartNodesVisibilityState(Guid modelPartId, List<Guid> hiddenNodesIds, List<Guid> visibleChildrenNodesIds)
        {
            ModelPartId = modelPartId;
            HiddenNodesIds = hiddenNodesIds;
            VisibleChildrenNodesIds = visibleChildrenNodesIds;
        }

        public Guid ModelPartId { get; }

        public List<Guid> HiddenNodesIds { get; }

        public List<Guid> VisibleChildrenNodesIds { get; }
    }
}
