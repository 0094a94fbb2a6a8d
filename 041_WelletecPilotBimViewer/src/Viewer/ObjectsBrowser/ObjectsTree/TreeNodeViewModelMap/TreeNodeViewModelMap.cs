/*
 * Keeps the lookup from tree node ids (node guid plus model part guid) to their view models, and
 * builds the object tree as nodes arrive in any order. Add routes each incoming node by kind
 * (existing node, model part root, folder or plain element) and attaches it to a parent found in
 * the map. A node whose parent is not present yet is parked in a waiting set. ConnectNodes and
 * FillParentlessNodes attach parked nodes later; the latter groups any leftovers under a generated
 * holder node per model part. A side map from node guid to the model parts containing it drives
 * IsSelfConflict, which is set on add and recomputed on removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeNodeViewModelMap
{
    /// <summary>
    /// Мапа ид узла дерева объектов <see cref="IfcNodeId"/> и модели представления <see cref="ObjectNodeViewModel"/>.
    /// </summary>
    public class TreeNodeViewModelMap : ITreeNodeViewModelMap
    {
        /// <summary>
        /// Primary index. The root is registered here at construction and again in Clear, so later
        /// Adds can resolve it as a parent.
        /// </summary>
        private readonly Dictionary<IfcNodeId, ObjectNodeViewModel> _nodesMap = new Dictionary<IfcNodeId, ObjectNodeViewModel>();
        private readonly IObjectNodesOwner _objectNodesOwner;
        private readonly ITypeImagesStorage _imageStorage;
        private readonly RootNodeViewModel _root;
        
        /// <summary>
        /// Карта идентификаторов узлов на множество моделей, к которым они относятся.<br/>
        /// Нужна для корректной работы поиска конфликтов.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<Guid>> _nodesToModelPartMap = new Dictionary<Guid, HashSet<Guid>>();
        /// <summary>
        /// Nodes added or moved without a resolvable parent. They stay in _nodesMap as well, and
        /// leave this set when ConnectNodes, FillParentlessNodes, a reconnection or Remove attaches
        /// or drops them.
        /// </summary>
        private readonly Dictionary<IfcNodeId, ObjectNodeViewModel> _waitingConnection = new Dictionary<IfcNodeId, ObjectNodeViewModel>();
        /// <summary>
        /// Told about each model part view model created in AddModelPartNodeViewModel and each one
        /// dropped in Remove.
        /// </summary>
        private readonly ModelPartDuplicatesManager _modelPartDuplicatesManager;

        /// <summary>
        /// Handed to every folder node for its icon and title.
        /// </summary>
        private readonly IType _folderType;

        public TreeNodeViewModelMap(
            RootNodeViewModel root, 
            IObjectNodesOwner objectNodesOwner,
            ITypeImagesStorage imageStorage,
            IType folderType)
        {
            _objectNodesOwner = objectNodesOwner;
            _imageStorage = imageStorage;
            _folderType = folderType;
            _root = root;
            _nodesMap[root.NodeId] = _root;

            _modelPartDuplicatesManager = new ModelPartDuplicatesManager();
        }

        /// <inheritdoc />
        public void Add(IModelPartInfo modelPartInfo, IfcNode node)
        {
            // An id already in the map means an update. The same parent only refreshes the view
            // model, while a changed parent moves the existing view model instead of creating a
            // new one.
            if (_nodesMap.TryGetValue(node.Id(), out var oldNode))
            {
                // Если родитель узла не изменился
                if (node.ParentGuid == oldNode.ParentId)
                {
                    oldNode.Update(node);
                }
                else
                {
                    ReconnectToParent(node, oldNode);
                }
            }
            else if(node.IsRootNode())
            {
                // Если приезжает модель, но до этого объекты приезжали без неё
                var modelPartViewModel = GetModelPart(node.ModelPartInfo.Id);
                // The lookup is by model part id, not node id, so a root node carrying a new guid
                // still lands on the existing model part view model.
                if (modelPartViewModel != null)
                {
                    // The old key is captured because Update may change NodeId; when it does, the
                    // map entry is re-keyed below.
                    var modelPartNodeId = modelPartViewModel.NodeId;
                    // When an IFC model part already has a different, non-empty project node, the
                    // new one is not merged. A second model part view model is created under the
                    // parent keyed (ParentGuid, empty), and the duplicates manager is told about
                    // it. This path returns before OnAdded.
                    if (modelPartViewModel.IfcProjectNodeId != Guid.Empty && 
                        modelPartViewModel.IfcProjectNodeId != node.Guid && 
                        modelPartInfo.IsIfc)
                    {
                        var rootNode = _nodesMap.TryGetValue(new IfcNodeId(node.ParentGuid, Guid.Empty), out var root) ? root : null;
                        AddModelPartNodeViewModel(modelPartInfo, node, rootNode);
                        return;
                    }

                    modelPartViewModel.Update(node);
                    if (modelPartInfo.ParentId != modelPartViewModel.ParentId)
                    {
                        // Moving to a new parent goes through ReconnectToParent, which applies the
                        // model part info itself.
                        ReconnectToParent(modelPartInfo, modelPartViewModel);
                    }
                    else
                    {
                        modelPartViewModel?.Update(modelPartInfo);
                    }

                    if (modelPartNodeId != modelPartViewModel.NodeId)
                    {
                        _nodesMap.Remove(modelPartNodeId);
                        _nodesMap.Add(modelPartViewModel.NodeId, modelPartViewModel);
                    }
                }
                else
                {
                    // The parents of model parts and folders are looked up with an empty model
                    // part guid, because those containers are keyed outside any model part.
                    var parentNodeViewModel = _nodesMap.TryGetValue(new IfcNodeId(node.ParentGuid, Guid.Empty), out var parent) ? parent : null;
                    AddModelPartNodeViewModel(modelPartInfo, node, parentNodeViewModel);
                }
            }
            else if (node.IsFolderNode())
            {
                // Folders are keyed and parented like model parts. A folder whose parent is not in
                // the map yet is parked by AddNodeViewModel.
                var parentNodeViewModel = _nodesMap.TryGetValue(new IfcNodeId(node.ParentGuid, Guid.Empty), out var parent) ? parent : null;
                var folderNode = new ModelPartFolderNodeViewModel(node, _objectNodesOwner, _folderType);
                AddNodeViewModel(folderNode, parentNodeViewModel);
            }
            else
            {
                // Ordinary elements are parented inside their own model part: the parent key
                // combines ParentGuid with this node's model part guid, or with an empty guid when
                // the node has none.
                var modelPartGuid = node.ModelPartInfo == null ? Guid.Empty : node.ModelPartInfo.Id;
                var parentNodeId = new IfcNodeId(node.ParentGuid, modelPartGuid);
                var parentNodeViewModel = _nodesMap.TryGetValue(parentNodeId, out var newParentNodeViewModel) ? newParentNodeViewModel : null;

                // This falls back to a parked parent. That parent is itself detached, so the
                // subtree hangs together and gets attached as a whole once the parent connects.
                if (parentNodeViewModel == null)
                    parentNodeViewModel = _waitingConnection.TryGetValue(parentNodeId, out var waitingParent) ? waitingParent : null;

                // Объект верхнего уровня любой модели не может иметь родителя в дереве модели
                // Если появится соответствующий баг - фантомные группы в дереве модели не отображаются
                // Чтобы не искать уже готового родителя для каждого объекта верхнего уровня модели используется этот костыль
                if (node.ParentGuid == Guid.Empty)
                    parentNodeViewModel = null;
                
                var elementNode = new ObjectNodeViewModel(node, _objectNodesOwner, false);
                AddNodeViewModel(elementNode, parentNodeViewModel);
            }
            // Runs after every branch except the IFC duplicate-project branch, which returns
            // early.
            OnAdded(node);
        }

        /// <summary>
        /// Moves an existing view model to the parent named by the incoming node. It detaches the
        /// node from its current parent, updates it, then attaches it to the new parent, or parks
        /// it when that parent is absent.
        /// </summary>
        private void ReconnectToParent(IfcNode node, ObjectNodeViewModel oldNode)
        {
            // Model parts and folders have parents keyed with an empty model part guid, while
            // elements have parents keyed within their own model part; ConnectNodes uses the same
            // rule.
            var modelPartId = oldNode.IsModelPart || oldNode.IsModelPartFolder
                ? Guid.Empty
                : oldNode.ModelPartId;
            var parentId = new IfcNodeId(node.ParentGuid, modelPartId);
            ObjectNodeViewModel newParentNode = GetViewModel(parentId);

            // Убираем у старого родителя старую ноду
            if (oldNode.Parent is ObjectNodeViewModel oldParentNode)
                oldParentNode.RemoveChild(oldNode);

            // Обновляем внутри ноды её родителя
            oldNode.Update(node);

            // Добавляем привязку нужной ноде в настоящим родителем для визуального обновления дерева
            if(newParentNode != null)
                newParentNode.AddChild(oldNode);

            // Once attached, the node leaves the waiting set and copies the new parent's check
            // state, so a moved node matches the subtree it joins.
            if (newParentNode == null)
            {
                _waitingConnection[oldNode.NodeId] = oldNode;
            }
            else
            {
                _waitingConnection.Remove(oldNode.NodeId);
                oldNode.IsChecked = newParentNode.IsChecked;
            }
        }

        /// <summary>
        /// This variant is driven by model part info. The old parent is found through the map using
        /// the ParentId from before the update, which is why it is removed from that parent before
        /// Update runs.
        /// </summary>
        private void ReconnectToParent(IModelPartInfo modelPart, ModelPartNodeViewModel oldNode)
        {
            var parentId = new IfcNodeId(modelPart.ParentId, Guid.Empty);
            ObjectNodeViewModel newParentNode = GetViewModel(parentId);

            // Убираем у старого родителя старую ноду
            GetViewModel(new IfcNodeId(oldNode.ParentId, Guid.Empty))?.RemoveChild(oldNode);

            // Обновляем внутри ноды её родителя
            oldNode.Update(modelPart);

            // Добавляем привязку нужной ноде в настоящим родителем для визуального обновления дерева
            if (newParentNode != null)
                newParentNode.AddChild(oldNode);

            if (newParentNode == null)
            {
                _waitingConnection[oldNode.NodeId] = oldNode;
            }
            else
            {
                _waitingConnection.Remove(oldNode.NodeId);
                oldNode.IsChecked = newParentNode.IsChecked;
            }
        }

        private void AddModelPartNodeViewModel(IModelPartInfo modelPartInfo, IfcNode node, ObjectNodeViewModel parentNodeViewModel)
        {
            var modelPartViewModel = new ModelPartNodeViewModel(modelPartInfo, node, _objectNodesOwner, _imageStorage);
            AddNodeViewModel(modelPartViewModel, parentNodeViewModel);
            // The duplicates manager is notified only after the view model is registered in the
            // map and attached.
            _modelPartDuplicatesManager.OnModelPartAdded(modelPartViewModel);
        }

        /// <summary>
        /// Добавляет узел объекта
        /// </summary>
        /// <param name="node">Новый узел</param>
        /// <param name="parent">Родительский узел</param>
        private void AddNodeViewModel(ObjectNodeViewModel node, ObjectNodeViewModel parent)
        {
            // Записываем узел к родительскому
            if (parent != null)
                parent.AddChild(node);

            // Indexer assignment replaces any entry with the same id instead of throwing, as a
            // re-add from FillParentlessNodes needs.
            _nodesMap[node.NodeId] = node;

            // Если родитель у объекта пустой - то записываем его в ожидающие прикрепления
            if (parent == null)
            {
                _waitingConnection[node.NodeId] = node;
            }

            // Records that this node guid occurs in this node's model part. The same guid seen in
            // parts A and B gives the set {A, B}, whose size of two OnAdded treats as a conflict.
            if (!_nodesToModelPartMap.TryGetValue(node.NodeId.NodeId, out var relatedModelParts))
            {
                relatedModelParts = new HashSet<Guid>();
                this._nodesToModelPartMap[node.NodeId.NodeId] = relatedModelParts;
            }

            relatedModelParts.Add(node.ModelPartId);
        }

        /// <summary>
        /// Проходит по всем не прикрепленным узлам пытаясь найти их родителя.
        /// </summary>
        public void ConnectNodes()
        {
            // Iterates over a snapshot because attached nodes are removed from _waitingConnection
            // inside the loop. Nodes whose parent is still missing stay parked for a later pass.
            foreach (var viewModel in _waitingConnection.Values.ToList())
            {
                var modelPartId = viewModel.IsModelPart || viewModel.IsModelPartFolder
                    ? Guid.Empty
                    : viewModel.ModelPartId;
                // Если родитель есть - то спокойно к нему крепим текущий узел
                if (_nodesMap.TryGetValue(new IfcNodeId(viewModel.ParentId, modelPartId), out var parent))
                {
                    parent.AddChild(viewModel);
                    _waitingConnection.Remove(viewModel.NodeId);
                }
            }
        }

        /// <inheritdoc />
        public void Remove(IfcNodeId id)
        {
            // Detaches the view model from its parent, informs the duplicates manager for model
            // parts, drops the map entry and updates conflict tracking. The removed node's own
            // children are not touched.
            if (_nodesMap.TryGetValue(id, out var viewModel))
            {
                if (viewModel.Parent is ObjectNodeViewModel parentNode)
                    parentNode.RemoveChild(viewModel);

                if (viewModel is ModelPartNodeViewModel modelPartNodeViewModel)
                    _modelPartDuplicatesManager.OnModelPartRemoved(modelPartNodeViewModel);

                _nodesMap.Remove(id);
                OnRemoved(id);
            }
            
            // The waiting set is cleaned even when the id was not in the main map.
            if (_waitingConnection.ContainsKey(id))
            {
                _waitingConnection.Remove(id);
            }
        }

        /// <summary>
        /// Поиск узла дерева объекта (или его фантомной обёртки)
        /// </summary>
        /// <param name="id">Ид поиска</param>
        /// <param name="getOnlyFakeNode">Нужно ли искать только фантомную обёртку или нужно возвращать основной узел, если в таблице их два</param>
        public ObjectNodeViewModel GetViewModel(IfcNodeId id, bool getOnlyFakeNode = false)
        {
            if (!_nodesMap.TryGetValue(id, out var node))
                return null;

            // With getOnlyFakeNode false the main node is returned. With true, FakeGeometryNode is
            // returned when one exists, and otherwise the main node.
            if (!getOnlyFakeNode || node.FakeGeometryNode == null)
                return node;

            return node.FakeGeometryNode;
        }

        public IEnumerable<ObjectNodeViewModel> GetAllViewModels()
        {
            // Returns the live dictionary value collection, so callers must not add or remove
            // nodes while enumerating it.
            return _nodesMap.Values;
        }

        public TreeNodeInfo TryToFindIfcNode(Guid nodeId)
        {
            // A linear scan that matches only the node guid. If the guid occurs in several model
            // parts, whichever entry the dictionary enumerates first is returned.
            var node = _nodesMap.Values.FirstOrDefault(x => x.NodeId.NodeId == nodeId);
            return node != null ? new TreeNodeInfo(node.NodeId, node.Type) : null;
        }

        public TreeNodeInfo GetIfcNode(IfcNodeId nodeId)
        {
            return _nodesMap.TryGetValue(nodeId, out var node)
                ? new TreeNodeInfo(node.NodeId, node.Type)
                : null;
        }

        public ModelPartNodeViewModel GetModelPart(Guid modelPartId)
        {
            // A linear scan over a fresh list of all model parts; if several share the id, the
            // first one found wins.
            return GetAllModelParts().FirstOrDefault(x => x.ModelPartId == modelPartId);
        }

        public void UpdateModelPartNode(IModelPartInfo modelPartInfo)
        {
            var modelPartNode = GetModelPart(modelPartInfo.Id);
            // A changed parent goes through ReconnectToParent, which calls Update itself, hence
            // the early return. An unknown model part id is ignored.
            if (modelPartNode != null && modelPartInfo.ParentId != modelPartNode.ParentId)
            {
                ReconnectToParent(modelPartInfo, modelPartNode);
                return;
            }

            modelPartNode?.Update(modelPartInfo);
        }

        public IReadOnlyList<ModelPartNodeViewModel> GetAllModelParts()
        {
            return _nodesMap.Values.OfType<ModelPartNodeViewModel>().ToList().AsReadOnly();
        }

        public void Clear()
        {
            // Children are cleared on every registered node, over a snapshot, before the maps are
            // emptied.
            foreach (var node in _nodesMap.Values.ToList())
            {
                node.ClearChildren();
            }

            _nodesMap.Clear();
            _waitingConnection.Clear();
            _nodesToModelPartMap.Clear();
            // The root is put back so that nodes added after a reset can still find it as their
            // parent.
            _nodesMap[_root.NodeId] = _root;
            _root.ClearChildren();
        }

        private void OnAdded(IfcNode node)
        {
            // Any status at or above IFC_PARSING_ERROR is treated as an error; this relies on the enum's
            // order.
            var hasError = node.RepresentationStatusFlag >= IfcRepresentationStatus.IFC_PARSING_ERROR;
            // HasError is set on the main view model for this id, not on any fake geometry
            // wrapper.
            var addedNode = GetViewModel(node.Id());
            if (addedNode != null)
                addedNode.HasError = hasError;

            // Every copy of a guid that is present in more than one model part is flagged,
            // including copies added earlier. Flags are only set here; clearing happens through
            // OnRemoved.
            if(_nodesToModelPartMap.TryGetValue(node.Guid, out var relatedParts) && relatedParts.Count > 1)
            {
                foreach (var modelPartId in relatedParts)
                {
                    var conflictId = new IfcNodeId(node.Guid, modelPartId);
                    var conflictNode = GetViewModel(conflictId);
                    if(conflictNode != null)
                        conflictNode.IsSelfConflict = true;
                }
            }
        }

        private void OnRemoved(IfcNodeId id)
        {
            // Only guids shared by several model parts need work. Remove has already dropped the
            // view model from _nodesMap, so InvalidateConflicts does not count it, even though its
            // model part is still in the set.
            if (_nodesToModelPartMap.TryGetValue(id.NodeId, out var relatedModelParts) && relatedModelParts.Count > 1)
            {
                InvalidateConflicts(id.NodeId, relatedModelParts);

                relatedModelParts.Remove(id.ModelPartId);
                if (!relatedModelParts.Any())
                {
                    this._nodesToModelPartMap.Remove(id.NodeId);
                }
            }
        }

        private void InvalidateConflicts(Guid nodeId, HashSet<Guid> relatedModelParts)
        {
            var relatedViewModels = new List<ObjectNodeViewModel>();
            foreach (var modelPartId in relatedModelParts)
            {
                var nodeId2 = new IfcNodeId(nodeId, modelPartId);
                if (_nodesMap.TryGetValue(nodeId2, out var conflictNode))
                {
                    relatedViewModels.Add(conflictNode);
                }
            }

            // Example: a guid in parts A, B and C, with C just removed, leaves two view models; 2
            // - 1 = 1, so A and B stay flagged. If only A remains, 1 - 1 = 0 and A is cleared.
            var newConflictsCount = relatedViewModels.Count - 1;
            var hasConflicts = Math.Max(0, newConflictsCount) != 0;
            foreach (var conflictNode in relatedViewModels)
            {
                conflictNode.IsSelfConflict = hasConflicts;
            }
        }

        /// <summary>
        /// A last-resort attachment pass. After ConnectNodes, each still-parked node whose model
        /// part id matches a model part view model is moved under one generated holder node per
        /// model part, placed under that model part with its ElementId as parent guid. Nodes from
        /// unknown model parts stay parked.
        /// </summary>
        public void FillParentlessNodes()
        {
            ConnectNodes();
            if (_waitingConnection.Count == 0)
                return;
            
            // Костыль для добавления операционных уровней к объектам, которые встречаются в нескольких частях модели
            // смотри #13064 для деталей
            var modelPartsDictionary = _nodesMap.Values.OfType<ModelPartNodeViewModel>()
                .GroupBy(x => x.ModelPartInfo.Id)
                .ToDictionary(g => g.Key, g => g.First());

            var newParentNodes = new Dictionary<Guid, ObjectNodeViewModel>();
            
            foreach (var pair in _waitingConnection.ToList())
            {
                if (!modelPartsDictionary.TryGetValue(pair.Key.ModelPartId, out var modelPartNode))
                    continue;

                if (!newParentNodes.TryGetValue(modelPartNode.NodeId.ModelPartId, out var newParent))
                {
                    // Each holder gets a fresh guid and a success status, and is registered
                    // through AddNodeViewModel like any other node, so it joins the map and the
                    // conflict tracking.
                    var guid = Guid.NewGuid();
                    var node = new IfcNode
                    {
                        Guid = guid,
                        ParentGuid = modelPartNode.ElementId,
                        Name = Resources.OthersNodeName,
                        Type = "OthersNode",
                        RepresentationStatusFlag = IfcRepresentationStatus.SUCCESS
                    };
                    newParent = new ObjectNodeViewModel(node, _objectNodesOwner, true);
                    AddNodeViewModel(newParent, modelPartNode);
                    newParentNodes[modelPartNode.NodeId.ModelPartId] = newParent;
                }
                // Re-registers the parked node under its same id; its model part is added to the
                // conflict map again, which the HashSet absorbs. The node then leaves the waiting
                // set.
                AddNodeViewModel(pair.Value, newParent);
                _waitingConnection.Remove(pair.Key);
            }
        }
    }
}
