/*
 * A tree node uses this contract to reach its owner. It reads the main command source and the flag
 * for hiding conflicts, and reports changes to visibility and to showing children.
 */
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree
{
    public interface IObjectNodesOwner
    {
        IMainCommandSource MainCommandSource { get; }

        bool HideConflicts { get; }

        /// <summary>
        /// Both callbacks take a sequence of nodes plus one flag, so a change to many nodes is
        /// reported in one call.
        /// </summary>
        void OnObjectNodeVisibilityChanged(IEnumerable<ObjectNodeViewModel> objectNode, bool visible);

        void OnObjectNodeShowChildrenChanged(IEnumerable<ObjectNodeViewModel> objectNode, bool visible);
    }
}
