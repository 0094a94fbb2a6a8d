/*
 * Takes changes to isolated nodes as pairs of node and visibility, and publishes them as an
 * observable stream of such lists.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Data.Services
{
    public interface INodeStateService
    {
        void ChangeIsolatedNodes(IList<(IfcNodeId Node, bool IsVisible)> nodes);

        IObservable<IList<(IfcNodeId node, bool isVisible)>> IsolatedNodes { get; }
    }
}
