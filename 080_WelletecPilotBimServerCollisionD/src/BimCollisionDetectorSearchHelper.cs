/*
 * Resolves a list of source objects into a set of IFC node ids through the BIM search service, and
 * can widen that set with every descendant of each hit. Descendants come from a per-model-part
 * parent-to-children index, walked breadth-first from each hit. One shared result set serves as
 * both the output and the visited set.
 */
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    public class BimCollisionDetectorSearchHelper : IBimCollisionDetectorSearchHelper
    {
        private readonly IParentToChildrenIndexReader _parentToChildrenIndexReader;
        private readonly IBimModelSearchService _bimModelSearchService;

        public BimCollisionDetectorSearchHelper(IParentToChildrenIndexReader parentToChildrenIndexReader, IBimModelSearchService bimModelSearchService)
        {
            _parentToChildrenIndexReader = parentToChildrenIndexReader;
            _bimModelSearchService = bimModelSearchService;
        }

        /// <summary>
        /// Without descendants, the service's own set is returned unchanged; otherwise a new set is
        /// filled.
        /// </summary>
        public HashSet<IfcNodeId> GetSearchResult(List<INObject> sources, bool includeDescendants)
        {
            var searchSet = _bimModelSearchService.BuildSearchSet(sources);
            var searchResult = _bimModelSearchService.GetSearchResultFromRequests(searchSet, null);

            if (!includeDescendants)
                return searchResult;

            var resultWithDescendants = new HashSet<IfcNodeId>();

            foreach (var nodeId in searchResult)
            {
                // Add returns false when this hit was already reached as a descendant of an
                // earlier hit, so its subtree is not walked a second time.
                if (resultWithDescendants.Add(nodeId))
                {
                    BreadthFirstTraverse(nodeId, resultWithDescendants);
                }
            }

            return resultWithDescendants;
        }

        private void BreadthFirstTraverse(IfcNodeId initialNode, HashSet<IfcNodeId> result)
        {
            var queue = new Queue<IfcNodeId>();
            queue.Enqueue(initialNode);

            while (queue.Count > 0)
            {
                var modelPartNode = queue.Dequeue();
                // A null hierarchy, or a node id absent from it, leaves the node as a leaf.
                var parentToChildren = _parentToChildrenIndexReader.GetParentToChildrenHierarchy(modelPartNode.ModelPartId);

                if (parentToChildren != null && parentToChildren.TryGetValue(modelPartNode.NodeId, out var children))
                {
                    foreach (var childId in children)
                    {
                        // Children are looked up only within the parent's model part, so they
                        // inherit its ModelPartId.
                        var ifcNodeId = new IfcNodeId(childId, modelPartNode.ModelPartId);
                        // Enqueue only newly added nodes, which also keeps a cycle in the index
                        // from looping forever.
                        if (result.Add(ifcNodeId))
                        {
                            queue.Enqueue(ifcNodeId);
                        }
                    }
                }
            }
        }
    }
}
