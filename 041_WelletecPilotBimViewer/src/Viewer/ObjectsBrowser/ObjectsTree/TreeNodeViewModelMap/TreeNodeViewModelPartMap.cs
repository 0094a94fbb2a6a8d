/*
 * Keeps the object tree's view models in step with IFC nodes that may arrive in any order. A node
 * whose parent is already in _map is attached at once. Otherwise it is parked in two dictionaries,
 * one grouped by parent id and one keyed by its own id, and it is attached recursively when that
 * parent arrives. The root view model sits in _map under Guid.Empty, and root IFC nodes become
 * model parts reported to the duplicates manager. _updatedMap records nodes updated in place since
 * the last ClearTemp, which Remove keeps rather than drops; FillParentlessNodes moves nodes parked
 * under Guid.Empty into an Others node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeNodeViewModelMap
{
    public class TreeNodeViewModelPartMap : ITreeNodeViewModelMap
    {
        private readonly IObjectNodesOwner _objectNodesOwner;
        private readonly ITypeImagesStorage _imageStorage;
        private readonly ModelPartDuplicatesManager _modelPartDuplicatesManager;

        // Дети узлов, чей родитель еще не порстроен. group by parentId
        private readonly Dictionary<Guid, HashSet<ObjectNodeViewModel>> _parentlessByParentId = new Dictionary<Guid, HashSet<ObjectNodeViewModel>>();
        /// <summary>
        /// The same parked nodes keyed by their own id, so GetViewModel and Remove can find them;
        /// it must stay in step with _parentlessByParentId.
        /// </summary>
        private readonly Dictionary<Guid, ObjectNodeViewModel> _parentlessById = new Dictionary<Guid, ObjectNodeViewModel>();

        // Все существующие в дереве узлы. В рута добавляется Guid.Empty, чтобы дети не требовалось перепривязывать при его порождении.
        private readonly Dictionary<Guid, ObjectNodeViewModel> _map = new Dictionary<Guid, ObjectNodeViewModel>();

        // Узлы, для которых хоть раз сработало событие обновление
        private readonly HashSet<Guid> _updatedMap = new HashSet<Guid>();


        public TreeNodeViewModelPartMap(RootNodeViewModel root, IObjectNodesOwner objectNodesOwner,
            ITypeImagesStorage imageStorage)
        {
            _objectNodesOwner = objectNodesOwner;
            _imageStorage = imageStorage;

            // Root IFC nodes whose ParentGuid is empty resolve to this view model as their parent.
            _map[Guid.Empty] = root;
            _modelPartDuplicatesManager = new ModelPartDuplicatesManager(root);
        }

        public void Add(IModelPartInfo modelPartInfo, IfcNode node)
        {
            // A node that returns with a new parent loses its updated mark and is removed. Its
            // updated descendants are parked under its id, so they reattach when the new view
            // model is added below.
            if (_map.TryGetValue(node.Guid, out var currentModel))
            {
                if (node.ParentGuid == currentModel.ParentId)
                {
                    _updatedMap.Add(node.Guid);
                    currentModel.Update(node);
                    return; // The tree is already built and it contains this node
                }
                
                _updatedMap.Remove(node.Guid);
                Remove(node.Id());
            }

            var parent = _map.TryGetValue(node.ParentGuid, out var nodeViewModel) ? nodeViewModel : null;
            // Only root nodes may resolve Guid.Empty to the root; any other node with an empty
            // parent is parked under Guid.Empty for FillParentlessNodes.
            if (node.ParentGuid == Guid.Empty && !node.IsRootNode())
            {
                parent = null;
            }

            if (node.IsRootNode())
            {
                AddModelPartNodeViewModel(modelPartInfo, node, parent);
                return;
            }

            var ifcNodeViewModel = new ObjectNodeViewModel(node, _objectNodesOwner, false);
            AddNodeViewModel(ifcNodeViewModel, parent);
        }

        private void AddModelPartNodeViewModel(IModelPartInfo modelPartInfo, IfcNode node,
            ObjectNodeViewModel parentNodeViewModel)
        {
            var modelPart = new ModelPartNodeViewModel(modelPartInfo, node, _objectNodesOwner, _imageStorage);
            AddNodeViewModel(modelPart, parentNodeViewModel);
            _modelPartDuplicatesManager.OnModelPartAdded(modelPart);
        }

        /// <summary>
        /// Attaching a node also drains the group parked under its id, recursively. If grandchild,
        /// child and parent arrive in that order, the first two stay parked and all three are
        /// linked when the parent comes.
        /// </summary>
        private void AddNodeViewModel(ObjectNodeViewModel node, ObjectNodeViewModel parent)
        {
            if (parent != null)
            {
                parent.AddChild(node);
                _map[node.ElementId] = node;
                if (_parentlessByParentId.TryGetValue(node.ElementId, out var parentlessNodesByParentId))
                {
                    foreach (var child in parentlessNodesByParentId)
                    {
                        AddNodeViewModel(child, node);
                        _parentlessById.Remove(child.ElementId);
                    }

                    _parentlessByParentId.Remove(node.ElementId);
                }
            }
            else
            {
                // With no parent the node enters both indexes, and a later node with this ParentId
                // picks it up.
                if (!_parentlessByParentId.TryGetValue(node.ParentId, out var parentlessNodes))
                {
                    parentlessNodes = new HashSet<ObjectNodeViewModel>();
                    _parentlessByParentId[node.ParentId] = parentlessNodes;
                }

                parentlessNodes.Add(node);
                _parentlessById[node.ElementId] = node;
            }
        }

        public ObjectNodeViewModel GetViewModel(IfcNodeId id)
        {
            // Falls back to parked nodes, so a view model can be returned before it is in the
            // tree; TryToFindIfcNode and GetIfcNode look only at _map.
            if (!_map.TryGetValue(id.NodeId, out var nodeViewModel))
            {
                if (!_parentlessById.TryGetValue(id.NodeId, out nodeViewModel))
                {
                    return null;
                }
            }

            return nodeViewModel;
        }

        public IEnumerable<ObjectNodeViewModel> GetAllViewModels()
        {
            return _map.Values;
        }

        public TreeNodeInfo TryToFindIfcNode(Guid nodeId)
        {
            if (!_map.TryGetValue(nodeId, out var model))
            {
                return null;
            }

            return new TreeNodeInfo(model.NodeId, model.Type);
        }

        public TreeNodeInfo GetIfcNode(IfcNodeId nodeId)
        {
            if (!_map.TryGetValue(nodeId.NodeId, out var model))
            {
                return null;
            }

            return new TreeNodeInfo(model.NodeId, model.Type);
        }

        /// <summary>
        /// Returns the non-fake NodeIds of the removed subtree, the single id of a parked node, or
        /// an empty list for an unknown id.
        /// </summary>
        public IReadOnlyList<IfcNodeId> Remove(IfcNodeId id)
        {
            if (_map.TryGetValue(id.NodeId, out var nodeViewModel))
            {
                var viewModel = nodeViewModel.Parent as ObjectNodeViewModel;
                viewModel?.RemoveChild(nodeViewModel);
                if (nodeViewModel is ModelPartNodeViewModel modelPartNodeViewModel)
                {
                    _modelPartDuplicatesManager.OnModelPartRemoved(modelPartNodeViewModel);
                }

                // Materialised first because the loop changes _map and the parked indexes. In this
                // pre-order a parent is handled first, so an updated child of a dropped parent
                // finds no parent and is parked under its id.
                var subtree = EnumerateSubtree(nodeViewModel).ToList();
                foreach (var node in subtree)
                {
                    if (_map.TryGetValue(node.ElementId, out var viewModelPart) && _updatedMap.Contains(node.ElementId))
                    {
                        var parentViewModel = _map.TryGetValue(viewModelPart.ParentId, out var exist) ? exist : null;
                        AddNodeViewModel(viewModelPart, parentViewModel);
                    }
                    else
                    {
                        _map.Remove(node.ElementId);
                    }
                }

                return subtree.Where(x => !x.IsFakeNode).Select(x => x.NodeId).ToList();
            }

            // Родитель еще не порстроен.
            if (_parentlessById.ContainsKey(id.NodeId))
            {
                RemoveFromParentless(id.NodeId);
                return new[] { id };
            }

            return Array.Empty<IfcNodeId>();
        }

        /// <summary>
        /// The id must be parked, since the indexer throws otherwise; an emptied group is dropped
        /// so no empty sets stay keyed by parent id.
        /// </summary>
        private void RemoveFromParentless(Guid nodeId)
        {
            var node = _parentlessById[nodeId];
            if (_parentlessByParentId.TryGetValue(node.ParentId, out var parentlessNodes))
            {
                parentlessNodes.Remove(node);
                if (parentlessNodes.Count == 0)
                {
                    _parentlessByParentId.Remove(node.ParentId);
                }
            }

            _parentlessById.Remove(nodeId);
        }

        /// <summary>
        /// Lazy recursive pre-order walk: each node is yielded before its descendants.
        /// </summary>
        private IEnumerable<ObjectNodeViewModel> EnumerateSubtree(ObjectNodeViewModel node)
        {
            yield return node;
            foreach (var child in node.Children)
                foreach (var descendant in EnumerateSubtree(child))
                    yield return descendant;
        }

        /// <summary>
        /// Resets only the lookup structures: the root stays under Guid.Empty, its Children are not
        /// touched here, and _updatedMap is left for ClearTemp.
        /// </summary>
        public void Clear()
        {
            var root = _map[Guid.Empty];
            _map.Clear();
            _map[Guid.Empty] = root;
            _parentlessByParentId.Clear();
            _parentlessById.Clear();
            _modelPartDuplicatesManager.Clear();
        }

        /// <summary>
        /// Forgets which nodes were updated, so later removals drop those nodes instead of keeping
        /// them.
        /// </summary>
        public void ClearTemp()
        {
            _updatedMap.Clear();
        }

        /// <summary>
        /// Does nothing when nothing is parked or no model part is in _map yet; otherwise it uses
        /// the first model part the dictionary yields.
        /// </summary>
        public void FillParentlessNodes()
        {
            if (_parentlessById.Count == 0)
            {
                return;
            }

            var anyModelPart = _map.Values.FirstOrDefault(x => x is ModelPartNodeViewModel);
            if (anyModelPart == null)
            {
                return;
            }

            // An existing Others child of that part is reused; otherwise one is built with a fresh
            // Guid and the constructor flag set to true, then attached like any other node.
            var othersNode = anyModelPart.Children.FirstOrDefault(x => x.Type == "OthersNode");
            if (othersNode == null)
            {
                var othersNodeGuid = Guid.NewGuid();
                var ifcNode = new IfcNode
                {
                    Guid = othersNodeGuid,
                    ParentGuid = anyModelPart.ElementId,
                    Name = Resources.OthersNodeName,
                    Type = "OthersNode",
                    RepresentationStatusFlag = IfcRepresentationStatus.OnlyDraft,
                    
                };
                othersNode = new ObjectNodeViewModel(ifcNode, _objectNodesOwner, true);
                AddNodeViewModel(othersNode, anyModelPart);
            }

            // A copy is needed because entries are removed from _parentlessById inside the loop.
            // Only nodes parked with an empty parent id move, and nodes waiting for a real parent
            // stay parked.
            var parentlessByIdClone = _parentlessById.ToList();
            foreach (var kvp in parentlessByIdClone)
            {
                // по с идее никто кроме Others не может остаться непривязанным
                if (kvp.Value.ParentId == Guid.Empty)
                {
                    AddNodeViewModel(kvp.Value, othersNode);
                    _parentlessById.Remove(kvp.Key);
                }
            }

            // Every node of the Guid.Empty group has just moved, so the group is dropped in one
            // step.
            _parentlessByParentId.Remove(Guid.Empty);
        }

        public ModelPartNodeViewModel GetModelPart(Guid modelPartId)
        {
            return GetAllModelParts().FirstOrDefault(x => x.ModelPartId == modelPartId);
        }

        public IReadOnlyList<ModelPartNodeViewModel> GetAllModelParts()
        {
            // A snapshot of only the root's direct model-part children, so model parts attached
            // deeper are not listed, and GetModelPart searches only these.
            return new ReadOnlyCollection<ModelPartNodeViewModel>(_map[Guid.Empty].Children.OfType<ModelPartNodeViewModel>().ToList());
        }
    }
}
