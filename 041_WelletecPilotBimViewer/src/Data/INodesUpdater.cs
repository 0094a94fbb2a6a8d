/*
 * Declares the single entry point through which model sources push scene changes. Nodes,
 * tessellations, collision meshes and cloud points come in through it, and nodes and whole model
 * parts go out through it. Visibility, diff highlighting, dimming and colours are set per node.
 * Batches arrive as read-only lists, so an implementation is given no way to change the caller's
 * list. Placement, local origin and scaling travel with each node or cloud point batch, and later
 * changes to them arrive through the OnModelPart…Changed members.
 */
using Welletec.Pilot.Bim.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Color = Welletec.Pilot.Bim.SDK.Color;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimViewer.Data
{
    /// <summary>
    /// Takes the scene's node updates (nodes, tessellations, touch points, visibility, colours, progress) from the model sources; DispatchingNodesUpdater hands them on on the UI thread.
    /// </summary>
    public interface INodesUpdater
    {
        void UpdateRemarksVisibility(IEnumerable<IfcNode> nodes, bool onUnloadModelPart);
        void AddOrUpdateTessellations(IReadOnlyList<Tessellation> tessellations);
        /// <summary>
        /// Each collision mesh carries its own Guid, and RemoveCollisionMeshes takes Guids of the
        /// same kind back.
        /// </summary>
        void AddCollisionMeshes(IReadOnlyList<(Guid guid, MeshProperties meshProperties, Tessellation tessellation)> meshes);
        void RemoveCollisionMeshes(IReadOnlyList<Guid> ids);
        void AddOrUpdateNodes(IReadOnlyList<IfcNode> nodes, Vector3d localOrigin, ModelPartPlacement modelPartPlacement);
        void UnloadModelPart(IModelPartInfo modelPartInfo);
        void ReportProgress(BimModelSource.BimProgress progress);
        /// <summary>
        /// removeFromObjTree defaults to true, so callers that omit it ask for removal from the
        /// object tree as well.
        /// </summary>
        void RemoveNodes(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true);
        void RemoveNodesAsync(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true);
        /// <summary>
        /// T is unconstrained, so a cloud point source of any type can be passed; the cache
        /// directory and the owning node go with it.
        /// </summary>
        void AddOrUpdateCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling);
        void AddCustomTouchPoint(Point3dfm point3dfm, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, IfcNodeId nodeId, Action<IScene> onClick);
        void SetNodesVisibility(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNode> nodes, bool visible);
        void SetNodesDiffHighlighting(IReadOnlyList<IfcNode> nodes, bool color, BimDiffKind diffKind);
        void ColorCollisionNodes(IEnumerable<IfcNodeId> nodes);
        void CompareFinished(IModelPartInfo modelPartInfo, BimModelPartVersionsDiffResult diffResult);
        void DimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes);
        void UnDimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes);
        void CompareStarted(IModelPartInfo modelPartInfo);
        void CloseProject();
        void HideProgress();
        void BeforeObjectsLoading();
        void SetObjectsLoading();
        void AfterObjectsLoaded();
        void OnModelPartChanged(IModelPartInfo modelPartInfo);
        void OnModelPartPlacementChanged(IModelPartInfo modelPartInfo, ModelPartPlacement placement);
        void OnModelPartAccessChanged(IModelPartInfo modelPartInfo, AccessLevel access);
        void OnModelPartScalingChanged(IModelPartInfo modelPartInfo, double scaling);
        void OnModelPartLocalOriginChanged(IModelPartInfo modelPartInfo, Vector3d localOrigin);
        void SetColor(IEnumerable<IfcNodeId> ids, Color color);
        void ClearColors(IEnumerable<IfcNodeId> ids);
    }
}

