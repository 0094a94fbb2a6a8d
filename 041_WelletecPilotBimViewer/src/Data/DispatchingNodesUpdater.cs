/*
 * Wraps an INodesUpdater so that most scene updates are posted to a context-thread dispatcher
 * instead of running on the caller's thread. Each forwarding method captures its arguments in a
 * lambda and hands it to RunAsync, which calls BeginInvoke and returns at once, so the inner
 * updater sees the call later on the dispatcher's thread. Most calls use Background priority and
 * CompareStarted uses Normal, while UpdateRemarksVisibility and RemoveNodes call the inner updater
 * directly. Both fields are set once in the constructor, and a null inner updater makes every
 * null-conditional forward a no-op.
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
using RendererCLI;
using System.Windows.Threading;

namespace Welletec.Pilot.BimViewer.Data
{
    public class DispatchingNodesUpdater : INodesUpdater
    {
        /// <summary>
        /// Target of every forwarded call; readonly, so it can only be null if the constructor
        /// received null.
        /// </summary>
        private readonly INodesUpdater _updater;
        /// <summary>
        /// Queue that receives each deferred action; never null-checked, so every RunAsync call
        /// needs it set.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;

        public DispatchingNodesUpdater(INodesUpdater updater, IContextThreadDispatcher dispatcher)
        {
            _updater = updater;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, unlike most of the class, so the caller must
        /// already be on a thread the inner updater accepts.
        /// </summary>
        public void UpdateRemarksVisibility(IEnumerable<IfcNode> nodes, bool onUnloadModelPart)
        {
            _updater?.UpdateRemarksVisibility(nodes, onUnloadModelPart);
        }

        public void AddOrUpdateTessellations(IReadOnlyList<Tessellation> tessellations)
        {
        }

        public void AddCollisionMeshes(IReadOnlyList<(Guid guid, MeshProperties meshProperties, Tessellation tessellation)> meshes)
        {
            // The lambda captures the list reference, not a copy, so the inner updater reads its
            // contents only when the action runs; a caller that changes the list after this
            // returns changes what gets applied.
            RunAsync(() => _updater?.AddCollisionMeshes(meshes), DispatcherPriority.Background);
        }

        public void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        {
            RunAsync(() => _updater.RemoveCollisionMeshes(ids), DispatcherPriority.Background);
        }

        public void AddOrUpdateNodes(IReadOnlyList<IfcNode> nodes, Vector3d localOrigin, ModelPartPlacement modelPartPlacement)
        {
            RunAsync(() => _updater?.AddOrUpdateNodes(nodes, localOrigin, modelPartPlacement), DispatcherPriority.Background);
        }

        public void UnloadModelPart(IModelPartInfo modelPartInfo)
        {
            RunAsync(() => _updater.UnloadModelPart(modelPartInfo), DispatcherPriority.Background);
        }

        public void ReportProgress(BimModelSource.BimProgress progress)
        {
        }

        /// <summary>
        /// Synchronous counterpart of RemoveNodesAsync: the removal is done before this returns,
        /// and it is not ordered after any work still waiting in the dispatcher queue.
        /// </summary>
        public void RemoveNodes(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true)
        {
            _updater?.RemoveNodes(nodes, removeFromObjTree);
        }

        public void RemoveNodesAsync(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true)
        {
            // No priority is passed, so RunAsync's default of Background applies, the same
            // priority as the other deferred updates.
            RunAsync(() => _updater?.RemoveNodes(nodes, removeFromObjTree));
        }

        /// <summary>
        /// The generic data source is captured as is and forwarded unchanged, so the inner updater
        /// decides what T it accepts.
        /// </summary>
        public void AddOrUpdateCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode node,
            Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling)
        {
            RunAsync(() => _updater?.AddOrUpdateCloudPoints(dataSource, modelPartCacheDirectory, node, localOrigin, modelPartPlacement, scaling), DispatcherPriority.Background);
        }

        public void AddCustomTouchPoint(Point3dfm point3dfm, TouchPointColorSchemeClass colorScheme,
            TouchPointType touchPointType, IfcNodeId nodeId, Action<IScene> onClick)
        {
            // The onClick callback is handed on untouched; it runs whenever and wherever the inner
            // updater invokes it.
            RunAsync(() => _updater?.AddCustomTouchPoint(point3dfm, colorScheme, touchPointType, nodeId, onClick), DispatcherPriority.Background);
        }

        public void SetNodesVisibility(IModelPartInfo modelPartInfo,
            IReadOnlyList<IfcNode> nodes, bool visible)
        {
            RunAsync(() => _updater?.SetNodesVisibility(modelPartInfo, nodes, visible), DispatcherPriority.Background);
        }

        public void SetNodesDiffHighlighting(IReadOnlyList<IfcNode> nodes,
            bool color, BimDiffKind diffKind)
        {
            RunAsync(() => _updater?.SetNodesDiffHighlighting(nodes, color, diffKind), DispatcherPriority.Background);
        }

        public void ColorCollisionNodes(IEnumerable<IfcNodeId> nodes)
        {
            RunAsync(() => _updater.ColorCollisionNodes(nodes), DispatcherPriority.Background);
        }

        public void CompareFinished(IModelPartInfo modelPartInfo,
            BimModelPartVersionsDiffResult diffResult)
        {
            RunAsync(() => _updater.CompareFinished(modelPartInfo, diffResult), DispatcherPriority.Background);
        }

        public void DimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes)
        {
            RunAsync(() => _updater?.DimNodes(modelPartInfo, nodes), DispatcherPriority.Background);
        }

        public void UnDimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes)
        {
            RunAsync(() => _updater?.UnDimNodes(modelPartInfo, nodes), DispatcherPriority.Background);
        }

        public void CompareStarted(IModelPartInfo modelPartInfo)
        {
            // Normal ranks above Background in WPF's DispatcherPriority order, so a dispatcher
            // that honours it can start the comparison before Background updates that were queued
            // earlier.
            RunAsync(() => _updater?.CompareStarted(modelPartInfo), DispatcherPriority.Normal);
        }

        public void CloseProject()
        {
            RunAsync(() => _updater?.CloseProject(), DispatcherPriority.Background);
        }

        public void HideProgress()
        {
            RunAsync(() => _updater?.HideProgress(), DispatcherPriority.Background);
        }

        public void BeforeObjectsLoading()
        {
            RunAsync(() => _updater?.BeforeObjectsLoading(), DispatcherPriority.Background);
        }

        public void SetObjectsLoading()
        {
            RunAsync(() => _updater?.SetObjectsLoading(), DispatcherPriority.Background);
        }

        public void AfterObjectsLoaded()
        {
            RunAsync(() => _updater?.AfterObjectsLoaded(), DispatcherPriority.Background);
        }

        public void OnModelPartChanged(IModelPartInfo modelPartInfo)
        {
            RunAsync(() => _updater?.OnModelPartChanged(modelPartInfo), DispatcherPriority.Background);
        }

        public void OnModelPartPlacementChanged(IModelPartInfo modelPartInfo, ModelPartPlacement placement)
        {
            RunAsync(() => _updater?.OnModelPartPlacementChanged(modelPartInfo, placement), DispatcherPriority.Background);
        }

        public void OnModelPartAccessChanged(IModelPartInfo modelPartInfo, AccessLevel access)
        {
            RunAsync(() => _updater?.OnModelPartAccessChanged(modelPartInfo, access), DispatcherPriority.Background);
        }

        public void OnModelPartScalingChanged(IModelPartInfo modelPartInfo, double scaling)
        {
            RunAsync(() => _updater?.OnModelPartScalingChanged(modelPartInfo, scaling), DispatcherPriority.Background);
        }

        public void OnModelPartLocalOriginChanged(IModelPartInfo modelPartInfo, Vector3d localOrigin)
        {
            RunAsync(() => _updater?.OnModelPartLocalOriginChanged(modelPartInfo, localOrigin), DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns before the action runs; callers get no completion signal or exception from the
        /// deferred work.
        /// </summary>
        private void RunAsync(Action action, DispatcherPriority priority = DispatcherPriority.Background)
        {
            // Invalid is not a usable queuing priority, so it is sent through the overload without
            // a priority and the dispatcher's own default applies.
            if (priority == DispatcherPriority.Invalid)
                _dispatcher.BeginInvoke(action);
            else
                _dispatcher.BeginInvoke(action, priority);
        }

        public void SetColor(IEnumerable<IfcNodeId> ids, Color color)
        {
            RunAsync(() => _updater?.SetColor(ids, color), DispatcherPriority.Background);
        }

        public void ClearColors(IEnumerable<IfcNodeId> ids)
        {
            RunAsync(() => _updater?.ClearColors(ids), DispatcherPriority.Background);
        }
    }
}
