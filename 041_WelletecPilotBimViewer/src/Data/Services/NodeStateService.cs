/*
 * Broadcasts isolated-node lists. Each ChangeIsolatedNodes call pushes its list to whoever is
 * subscribed to IsolatedNodes at that moment. A plain Subject keeps nothing, so a late subscriber
 * does not get earlier lists.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Data.Services
{
    class NodeStateService : INodeStateService
    {
        private readonly Subject<IList<(IfcNodeId id, bool isVisible)>> _isolatedNodes;

        public NodeStateService()
        {
            _isolatedNodes = new Subject<IList<(IfcNodeId id, bool isVisible)>>();
        }

        public IObservable<IList<(IfcNodeId node, bool isVisible)>> IsolatedNodes => _isolatedNodes;
        public void ChangeIsolatedNodes(IList<(IfcNodeId Node, bool IsVisible)> nodes)
        {
            _isolatedNodes.OnNext(nodes);
        }
    }
}
