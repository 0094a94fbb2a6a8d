/*
 * Carries the model parts' node changes into the render scene and the objects tree. Scene writes
 * run inside a using block over UpdateScene(false); its result may be null, and then every write
 * in that block is skipped. Tree writes go through ObjectsTree and its TreeNodesMap, each of which
 * may also be null, so the scene and the tree can each be updated without the other. Custom touch
 * points keep their click actions in a map keyed by the id the scene gives them, and many of the
 * service's callbacks are left empty here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using Color = Welletec.Pilot.Bim.SDK.Color;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    /// <summary>
    /// The scene's nodes updater: the model tab subscribes it to its data update service through a
    /// DispatchingNodesUpdater, so the model parts' nodes reach the scene (meshes, visibility, colours,
    /// touch points) and the objects tree's map on the UI thread.
    /// </summary>
    public partial class RenderViewerViewModel : INodesUpdater
    {
        /// <summary>
        /// Maps a touch point id returned by AddTouchPoint to the action run when that point is
        /// clicked; it is only ever added to in this file.
        /// </summary>
        private readonly Dictionary<uint, Action<IScene>> _customTouchPoints = new Dictionary<uint, Action<IScene>>();

        /// <summary>
        /// A remark's touch point stands in the scene by its remark (RemarkIds), not by its node;
        /// the remarks list shows and hides them.
        /// </summary>
        public void UpdateRemarksVisibility(IEnumerable<IfcNode> nodes, bool onUnloadModelPart)
        {
        }

        public void AddOrUpdateTessellations(IReadOnlyList<Tessellation> tessellations)
        {
            // When no scene is returned, the loop still walks every tessellation, but nothing is
            // added.
            using (var updateScene = UpdateScene(false))
                foreach (var tessellation in tessellations)
                    updateScene?.AddTessellation(tessellation);
        }

        public void AddCollisionMeshes(IReadOnlyList<(Guid guid, MeshProperties meshProperties, Tessellation tessellation)> meshes)
        {
            // The tuples are copied into a new list of the same shape before being handed to the
            // scene.
            using (var updateScene = UpdateScene(false))
                updateScene?.AddCollisionMeshes(meshes.Select(m => (m.guid, m.meshProperties, m.tessellation)).ToList());
        }

        public void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.RemoveCollisionMeshes(ids);
        }

        /// <summary>
        /// A removed node leaves the scene and the tree; the others are (re)added to both, shown
        /// unless the tree hides them.
        /// </summary>
        public void AddOrUpdateNodes(IReadOnlyList<IfcNode> nodes, Vector3d localOrigin, ModelPartPlacement modelPartPlacement)
        {
            // The hidden set is read before the meshes are rebuilt, so a node the tree hides stays
            // hidden when it is re-added. With no tree, the set is empty and every node is shown.
            var hidden = ObjectsTree?.GetObjectIdsWithHiddenState() ?? new HashSet<IfcNodeId>();
            using (var updateScene = UpdateScene(false))
            {
                foreach (var node in nodes)
                {
                    // Each node either loses its mesh or gets it again. For example, a live node
                    // whose id is in the hidden set is added with visible = false.
                    if (node.IsNodeRemoved())
                        updateScene?.RemoveMesh(node.Id());
                    else
                        updateScene?.AddMeshes(node, localOrigin, modelPartPlacement, !hidden.Contains(node.Id()), false);
                }
            }

            // The tree is changed only after the scene block is disposed. Without a tree map, the
            // scene changes above still stand.
            var treeNodesMap = ObjectsTree?.TreeNodesMap;
            if (treeNodesMap == null)
                return;
            // Removed nodes leave the map before the rest are added or updated in one call; that
            // call's out result is discarded.
            foreach (var node in nodes.Where(n => n.IsNodeRemoved()))
                treeNodesMap.Remove(node.Id());
            treeNodesMap.AddOrUpdateNodes(nodes.Where(n => !n.IsNodeRemoved()).ToList(), out _);
        }

        public void UnloadModelPart(IModelPartInfo modelPartInfo)
        {
            // Only the part's tree node is refreshed here; its meshes are not removed.
            ObjectsTree?.TreeNodesMap?.UpdateModelPartNode(modelPartInfo);
        }

        /// <summary>
        /// The model tab shows no loading progress of the scene.
        /// </summary>
        public void ReportProgress(BimProgress progress)
        {
        }

        public void RemoveNodes(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true)
        {
            // Meshes are removed first, and the tree afterwards if requested.
            using (var updateScene = UpdateScene(false))
                foreach (var id in nodes)
                    updateScene?.RemoveMesh(id);

            var treeNodesMap = ObjectsTree?.TreeNodesMap;
            // Passing false for removeFromObjTree keeps the tree entries even though the meshes
            // are gone.
            if (!removeFromObjTree || treeNodesMap == null)
                return;
            foreach (var id in nodes)
                treeNodesMap.Remove(id);
        }

        public void RemoveNodesAsync(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true)
        {
            // This runs synchronously on the caller's thread, exactly as RemoveNodes does.
            RemoveNodes(nodes, removeFromObjTree);
        }

        public void AddOrUpdateCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode node, Vector3d localOrigin,
            ModelPartPlacement modelPartPlacement, double scaling)
        {
            using (var updateScene = UpdateScene(false))
                updateScene?.AddCloudPoints(dataSource, modelPartCacheDirectory, node, localOrigin, modelPartPlacement, scaling);
            // OnObjectsLoaded runs after the scene block whether or not a scene was returned.
            OnObjectsLoaded();
        }

        /// <summary>
        /// A click on the touch point runs onClick (TryHandleTouchPointClick).
        /// </summary>
        public void AddCustomTouchPoint(Point3dfm point3dfm, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType,
            IfcNodeId nodeId, Action<IScene> onClick)
        {
            using (var updateScene = UpdateScene(false))
            {
                // With no scene, no point is added and onClick is never stored.
                if (updateScene == null)
                    return;
                // The key is the id the scene returns. If the same id comes back again, the
                // indexer replaces the earlier action.
                _customTouchPoints[updateScene.AddTouchPoint(point3dfm, colorScheme, touchPointType, nodeId)] = onClick;
            }
        }

        public void SetNodesVisibility(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNode> nodes, bool visible)
        {
            // The tree and the scene are both told about the change, each with its own freshly
            // built id list.
            ObjectsTree?.ChangeNodesVisibility(nodes.Select(n => n.Id()).ToList(), visible);
            UpdateObjectsVisibility(nodes.Select(n => n.Id()).ToList(), visible);
        }

        /// <summary>
        /// A compared node takes its change kind's colour (BimDiffColors); unhighlighted, its own.
        /// </summary>
        public void SetNodesDiffHighlighting(IReadOnlyList<IfcNode> nodes, bool color, BimDiffKind diffKind)
        {
            using (var updateScene = UpdateScene(false))
            {
                if (updateScene == null)
                    return;
                // Every node gets exactly one call. Uncoloring wins over the kind, and any kind
                // not listed falls through to the unchanged colour.
                foreach (var id in nodes.Select(n => n.Id()))
                {
                    if (!color)
                        updateScene.UncolorMesh(id);
                    else if (diffKind == BimDiffKind.Added)
                        updateScene.ColorAddedMesh(id);
                    else if (diffKind == BimDiffKind.Removed)
                        updateScene.ColorRemovedMesh(id);
                    else if (diffKind == BimDiffKind.Modified)
                        updateScene.ColorModifiedMesh(id);
                    else if (diffKind == BimDiffKind.AttributesModified)
                        updateScene.ColorAttributesModifiedMesh(id);
                    else
                        updateScene.ColorUnchangedMesh(id);
                }
            }
        }

        // The data update service passes these on, but no model source raises them.
        public void ColorCollisionNodes(IEnumerable<IfcNodeId> nodes)
        {
        }

        /// <summary>
        /// In this class, compare colours come only through SetNodesDiffHighlighting, so the start
        /// and end of a compare need no work.
        /// </summary>
        public void CompareFinished(IModelPartInfo modelPartInfo, BimModelPartVersionsDiffResult diffResult)
        {
        }

        public void CompareStarted(IModelPartInfo modelPartInfo)
        {
        }

        /// <summary>
        /// The project and loading callbacks do nothing in this view model.
        /// </summary>
        public void CloseProject()
        {
        }

        public void HideProgress()
        {
        }

        public void BeforeObjectsLoading()
        {
        }

        public void SetObjectsLoading()
        {
        }

        public void AfterObjectsLoaded()
        {
        }

        public void OnModelPartAccessChanged(IModelPartInfo modelPartInfo, AccessLevel access)
        {
        }

        /// <summary>
        /// Scaling and local-origin changes are not applied here, while placement changes are.
        /// </summary>
        public void OnModelPartScalingChanged(IModelPartInfo modelPartInfo, double scaling)
        {
        }

        public void OnModelPartLocalOriginChanged(IModelPartInfo modelPartInfo, Vector3d localOrigin)
        {
        }

        public void DimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes)
        {
            // Dimming ignores the model part; only the ids are passed on.
            UpdateObjectsDimState(nodes, true);
        }

        public void UnDimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes)
        {
            UpdateObjectsDimState(nodes, false);
        }

        /// <summary>
        /// The model part's node in the tree takes its new name, state and access.
        /// </summary>
        public void OnModelPartChanged(IModelPartInfo modelPartInfo)
        {
            ObjectsTree?.TreeNodesMap?.UpdateModelPartNode(modelPartInfo);
        }

        public void OnModelPartPlacementChanged(IModelPartInfo modelPartInfo, ModelPartPlacement placement)
        {
            // The placement goes straight to _scene, outside any UpdateScene block, and is skipped
            // when there is no scene.
            _scene?.SetModelPartPlacement(modelPartInfo.Id, placement);
        }

        public void SetColor(IEnumerable<IfcNodeId> ids, Color color)
        {
            // The colour is applied through the view model's custom-colour path.
            SetCustomColor(ids, color);
        }
    }
}
