/*
 * Resolves the search sets that a root search set references, directly or through other sets,
 * using an iterative depth-first walk. Each referenced Guid is loaded once through the state
 * provider. A set is marked Visiting while its own references are walked and Visited once they are
 * done; reaching a Visiting set again signals a cycle. On success, the optional queue receives
 * each reachable set after all of its references, so dependencies come first. The first missing,
 * invalid or cyclic reference stops the walk and is returned with its error kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public class SearchSetReferencesSolver : ISearchSetReferencesSolver
    {
        private readonly ISearchSetStateProvider _searchSetStateProvider;
        
        public SearchSetReferencesSolver(ISearchSetStateProvider searchSetStateProvider)
        {
            _searchSetStateProvider = searchSetStateProvider;
        }

        public bool TryResolveReferences(Guid rootSearchSetId,
            IReadOnlyList<SearchSetReferenceExpressionState> rootSearchSetReferences,
            List<SearchSetStateEx> referencesExecutionQueue, 
            out ResolveReferencesErrorType error,
            out SearchSetReferenceExpressionState faultyReference)
        {
            error = ResolveReferencesErrorType.None;
            faultyReference = null;
            var queue = referencesExecutionQueue;

            // Caches the loaded state per Guid so that the queue step can look it up when a node
            // is popped.
            var visitedNodes = new Dictionary<Guid, SearchSetStateEx>();
            // The root is seeded as Visiting, so any reference leading back to it is reported as a
            // cycle. The root itself is never pushed or queued.
            var nodeStatus = new Dictionary<Guid, NodeStatus>
            {
                {rootSearchSetId, NodeStatus.Visiting}
            };

            var nodeStack = new Stack<DepthFirstSearchNode>();

            // Each root reference starts its own walk. The status maps persist across walks, so a
            // set already reached earlier is skipped rather than loaded or queued twice.
            foreach (var reference in rootSearchSetReferences)
            {
                var node = new DepthFirstSearchNode(reference);
                // A false result with error None means the set is already Visited, and the
                // reference is skipped.
                if (TryInitializeDepthFirstSearchNode(node, nodeStatus, visitedNodes, out error))
                {
                    nodeStack.Push(node);
                }
                else if (error != ResolveReferencesErrorType.None)
                {
                    faultyReference = node.Current;
                    return false;
                }

                while (nodeStack.Any())
                {
                    var parentNode = nodeStack.Peek();
                    // Advances the enumerator of the top node one child at a time. Example:
                    // root→A, A→B pushes A, then B; B is finished before A's enumerator moves on.
                    if (parentNode.DependenciesEnumerator.MoveNext())
                    {
                        var childNode = new DepthFirstSearchNode(parentNode.DependenciesEnumerator.Current);
                        if (TryInitializeDepthFirstSearchNode(childNode, nodeStatus, visitedNodes, out error))
                        {
                            nodeStack.Push(childNode);
                        }
                        else if (error != ResolveReferencesErrorType.None)
                        {
                            faultyReference = childNode.Current;
                            return false;
                        }
                        
                        continue;
                    }
                    
                    // All children are done: the set is marked Visited and popped, then queued, so
                    // with root→A→B the queue receives B before A.
                    parentNode.DependenciesEnumerator.Dispose();
                    parentNode.DependenciesEnumerator = null;
                    nodeStatus[parentNode.Current.Value] = NodeStatus.Visited;
                    nodeStack.Pop();

                    // Passing a null queue only checks the references for errors without
                    // collecting an order.
                    if (queue != null)
                    {
                        SearchSetStateEx searchSetState = visitedNodes[parentNode.Current.Value];
                        queue.Add(searchSetState);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only for a set seen for the first time that exists and is valid. Its
        /// references enumerator is attached so that the walk can descend into it.
        /// </summary>
        private bool TryInitializeDepthFirstSearchNode(
            DepthFirstSearchNode node,
            Dictionary<Guid, NodeStatus> nodeStatusDict,
            Dictionary<Guid, SearchSetStateEx> searchSetStatesDict,
            out ResolveReferencesErrorType error)
        {
            error = ResolveReferencesErrorType.None;
            if (!nodeStatusDict.TryGetValue(node.Current.Value, out var currentNodeStatus))
            {
                // The set is marked Visiting before it is loaded, so a second path reaching it
                // during its own walk sees the cycle.
                nodeStatusDict[node.Current.Value] = NodeStatus.Visiting;
                if (!_searchSetStateProvider.TryGetSearchSetState(node.Current.Value, out var searchSetState))
                {
                    error = ResolveReferencesErrorType.SearchSetNotFound;
                    return false;
                }

                // The state is stored before validation, but an invalid set ends the whole walk
                // anyway.
                searchSetStatesDict.Add(searchSetState.Id, searchSetState);
                if (!searchSetState.IsSearchSetValid())
                {
                    error = ResolveReferencesErrorType.SearchSetInvalid;
                    return false;
                }
                
                node.DependenciesEnumerator = searchSetState.SearchSetReferencesState.GetEnumerator();

                return true;
            }

            // Visiting means the set is an ancestor on the current path, which is a cycle. Visited
            // returns false with no error, and the set is skipped.
            if (currentNodeStatus == NodeStatus.Visiting)
            {
                error = ResolveReferencesErrorType.CyclicalReference;
            }

            return false;
        }

        private enum NodeStatus
        {
            Visiting,
            Visited
        }

        private class DepthFirstSearchNode
        {
            public DepthFirstSearchNode(SearchSetReferenceExpressionState current)
            {
                Current = current;
            }

            public SearchSetReferenceExpressionState Current { get; }
            public IEnumerator<SearchSetReferenceExpressionState> DependenciesEnumerator { get; set; }
        }
    }
}
