/*
 * Fans out model, version, remark, relation, issue and search-panel notifications to subscribed
 * listeners. The service keeps one Listener<T> list per listener interface and implements each of
 * those interfaces itself. A producer can therefore call it like a single updater, and every live
 * subscriber of the matching kind gets the call in subscription order. Listener<T> holds weak
 * references, so a subscriber that is garbage-collected without unsubscribing is dropped the next
 * time its list is read.
 */
using System;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.SDK.Search;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Viewer.SearchSets;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.BimViewer.Data.DataUpdateService
{
    /// <summary>
    /// Each notification method takes a snapshot of the matching list before dispatch. A listener
    /// that subscribes or unsubscribes inside a callback therefore affects only later
    /// notifications.
    /// </summary>
    class UpdateDataService : IUpdateDataService, INodesUpdater, IVersionsUpdater, IRemarksUpdater, IDisposable, IRelationsUpdater, IIssueItemsUpdater, ISearchPanelUpdater
    {
        /// <summary>
        /// The largest group. Most notifications go here, including UpdateRemarksVisibility and the
        /// first half of OnModelPartChanged.
        /// </summary>
        private readonly Listener<INodesUpdater> _nodesUpdaterListeners = new Listener<INodesUpdater>();
        /// <summary>
        /// Receives AddOrUpdateRemarks, DeleteRemarks and CleanRemarks. Remark visibility goes to
        /// node listeners instead.
        /// </summary>
        private readonly Listener<IRemarksUpdater> _remarksListeners = new Listener<IRemarksUpdater>();
        /// <summary>
        /// Receives version invalidation and unloading, VersionsLoaded, model-part load and unload
        /// notices, and the second half of OnModelPartChanged.
        /// </summary>
        private readonly Listener<IVersionsUpdater> _versionUpdaterListeners = new Listener<IVersionsUpdater>();
        private readonly Listener<IRelationsUpdater> _relationsListeners = new Listener<IRelationsUpdater>();
        private readonly Listener<IIssueItemsUpdater> _issuesListeners = new Listener<IIssueItemsUpdater>();
        /// <summary>
        /// Only SearchServiceUpdated and ModelPartStateUpdated dispatch to this list.
        /// </summary>
        private readonly Listener<ISearchPanelUpdater> _searchPanelListeners = new Listener<ISearchPanelUpdater>();

        /// <summary>
        /// The overload is chosen at compile time from the argument's static type. An object that
        /// implements several updater interfaces must be subscribed once per interface to receive
        /// each kind.
        /// </summary>
        public void Subscribe(ISearchPanelUpdater searchPanelUpdater)
        {
            _searchPanelListeners.Subscribe(searchPanelUpdater);
        }

        /// <summary>
        /// Removes every entry that points at this instance, including duplicates from repeated
        /// Subscribe calls.
        /// </summary>
        public void Unsubscribe(ISearchPanelUpdater searchPanelUpdater)
        {
            _searchPanelListeners.Unsubscribe(searchPanelUpdater);
        }

        /// <summary>
        /// Only a weak reference is kept. The listener must stay referenced elsewhere, or it stops
        /// receiving calls once it is collected.
        /// </summary>
        public void Subscribe(INodesUpdater nodesUpdater)
        {
            _nodesUpdaterListeners.Subscribe(nodesUpdater);
        }

        public void Unsubscribe(INodesUpdater nodesUpdater)
        {
            _nodesUpdaterListeners.Unsubscribe(nodesUpdater);
        }

        public void Subscribe(IRemarksUpdater remarksUpdater)
        {
            _remarksListeners.Subscribe(remarksUpdater);
        }

        public void Unsubscribe(IRemarksUpdater remarksUpdater)
        {
            _remarksListeners.Unsubscribe(remarksUpdater);
        }

        public void Subscribe(IVersionsUpdater versionUpdater)
        {
            _versionUpdaterListeners.Subscribe(versionUpdater);
        }

        public void Unsubscribe(IVersionsUpdater versionUpdater)
        {
            _versionUpdaterListeners.Unsubscribe(versionUpdater);
        }

        public void Subscribe(IRelationsUpdater relationUpdater)
        {
            _relationsListeners.Subscribe(relationUpdater);
        }

        public void Unsubscribe(IRelationsUpdater relationUpdater)
        {
            _relationsListeners.Unsubscribe(relationUpdater);
        }

        public void Subscribe(IIssueItemsUpdater issueItemsListener)
        {
            _issuesListeners.Subscribe(issueItemsListener);
        }

        public void Unsubscribe(IIssueItemsUpdater issueItemsListener)
        {
            _issuesListeners.Unsubscribe(issueItemsListener);
        }

        /// <summary>
        /// Clears all six lists at once. Without this, live subscribers keep receiving calls,
        /// because only collection removes them.
        /// </summary>
        public void UnsubscribeAll()
        {
            _nodesUpdaterListeners.UnsubscribeAll();
            _remarksListeners.UnsubscribeAll();
            _versionUpdaterListeners.UnsubscribeAll();
            _relationsListeners.UnsubscribeAll();
            _issuesListeners.UnsubscribeAll();
            _searchPanelListeners.UnsubscribeAll();
        }

        /// <summary>
        /// Every node listener receives the same list instance.
        /// </summary>
        public void AddCollisionMeshes(IReadOnlyList<(Guid guid, MeshProperties meshProperties, Tessellation tessellation)> meshes)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.AddCollisionMeshes(meshes);
            }
        }

        public void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.RemoveCollisionMeshes(ids);
            }
        }

        public void AddOrUpdateTessellations(IReadOnlyList<Tessellation> tessellations)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.AddOrUpdateTessellations(tessellations);
            }
        }

        /// <summary>
        /// localOrigin and modelPartPlacement are forwarded as given; no per-listener adjustment
        /// happens here.
        /// </summary>
        public void AddOrUpdateNodes(IReadOnlyList<IfcNode> nodes, Vector3d localOrigin, ModelPartPlacement modelPartPlacement)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.AddOrUpdateNodes(nodes, localOrigin, modelPartPlacement);
            }
        }

        public void UnloadModelPart(IModelPartInfo modelPartInfo)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.UnloadModelPart(modelPartInfo);
            }
        }

        /// <summary>
        /// Progress reports go to node listeners only.
        /// </summary>
        public void ReportProgress(BimProgress progress)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.ReportProgress(progress);
            }
        }

        /// <summary>
        /// The removeFromObjTree flag, true by default, is passed through unchanged.
        /// </summary>
        public void RemoveNodes(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.RemoveNodes(nodes, removeFromObjTree);
            }
        }

        /// <summary>
        /// Returns void. Each listener's RemoveNodesAsync is invoked in turn, nothing is awaited
        /// here, and the method returns when the last call returns.
        /// </summary>
        public void RemoveNodesAsync(IReadOnlyList<IfcNodeId> nodes, bool removeFromObjTree = true)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.RemoveNodesAsync(nodes, removeFromObjTree);
            }
        }

        /// <summary>
        /// T is inferred from the argument and passed on, so each listener's generic method runs
        /// with the same type.
        /// </summary>
        public void AddOrUpdateCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.AddOrUpdateCloudPoints(dataSource, modelPartCacheDirectory, node, localOrigin, modelPartPlacement, scaling);
            }
        }

        /// <summary>
        /// The same onClick delegate is handed to every node listener.
        /// </summary>
        public void AddCustomTouchPoint(Point3dfm point3dfm, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, IfcNodeId nodeId, Action<IScene> onClick)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.AddCustomTouchPoint(point3dfm, colorScheme, touchPointType, nodeId, onClick);
            }
        }

        /// <summary>
        /// One method serves both directions: the visible flag decides between showing and hiding.
        /// </summary>
        public void SetNodesVisibility(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNode> nodes, bool visible)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.SetNodesVisibility(modelPartInfo, nodes, visible);
            }
        }

        /// <summary>
        /// highlight and diffKind travel together, so a call that turns highlighting off still
        /// carries a diff kind.
        /// </summary>
        public void SetNodesDiffHighlighting(IReadOnlyList<IfcNode> nodes, bool highlight, BimDiffKind diffKind)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.SetNodesDiffHighlighting(nodes, highlight, diffKind);
            }
        }

        /// <summary>
        /// The same IEnumerable goes to every listener. If listeners enumerate it, a lazy sequence
        /// is evaluated once per listener.
        /// </summary>
        public void ColorCollisionNodes(IEnumerable<IfcNodeId> nodes)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.ColorCollisionNodes(nodes);
            }
        }

        /// <summary>
        /// Pairs with CompareStarted; both dispatch only to node listeners.
        /// </summary>
        public void CompareFinished(IModelPartInfo modelPartInfo, BimModelPartVersionsDiffResult diffResult)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.CompareFinished(modelPartInfo, diffResult);
            }
        }

        /// <summary>
        /// DimNodes and UnDimNodes take the same arguments. Nothing here records which nodes are
        /// dimmed.
        /// </summary>
        public void DimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.DimNodes(modelPartInfo, nodes);
            }
        }

        public void UnDimNodes(IModelPartInfo modelPartInfo, IReadOnlyList<IfcNodeId> nodes)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.UnDimNodes(modelPartInfo, nodes);
            }
        }

        public void CompareStarted(IModelPartInfo modelPartInfo)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.CompareStarted(modelPartInfo);
            }
        }

        /// <summary>
        /// BeforeObjectsLoading, SetObjectsLoading and AfterObjectsLoaded are separate calls, and
        /// this service does not check the order in which they arrive.
        /// </summary>
        public void BeforeObjectsLoading()
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.BeforeObjectsLoading();
            }
        }

        public void SetObjectsLoading()
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.SetObjectsLoading();
            }
        }

        public void AfterObjectsLoaded()
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.AfterObjectsLoaded();
            }
        }

        public void HideProgress()
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.HideProgress();
            }
        }

        /// <summary>
        /// Only node listeners are told; the other lists keep their subscribers.
        /// </summary>
        public void CloseProject()
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.CloseProject();
            }
        }

        /// <summary>
        /// refresh defaults to true and modelPartContext to null. Both reach every version listener
        /// unchanged, together with the versions list.
        /// </summary>
        public void InvalidateVersions(IReadOnlyList<FileVersion> versions, bool refresh = true, List<Guid> modelPartContext = null)
        {
            foreach (var versionsUpdater in _versionUpdaterListeners.GetListeners())
            {
                versionsUpdater.InvalidateVersions(versions, refresh, modelPartContext);
            }
        }

        public void UnloadVersions(IReadOnlyList<FileVersion> versions)
        {
            foreach (var versionsUpdater in _versionUpdaterListeners.GetListeners())
            {
                versionsUpdater.UnloadVersions(versions);
            }
        }

        public void VersionsLoaded()
        {
            foreach (var versionsUpdater in _versionUpdaterListeners.GetListeners())
            {
                versionsUpdater.VersionsLoaded();
            }
        }

        /// <summary>
        /// The only method that reaches two groups: node listeners are notified first, then version
        /// listeners.
        /// </summary>
        public void OnModelPartChanged(IModelPartInfo modelPartInfo)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.OnModelPartChanged(modelPartInfo);
            }

            foreach (var versionsUpdater in _versionUpdaterListeners.GetListeners())
            {
                versionsUpdater.OnModelPartChanged(modelPartInfo);
            }
        }

        /// <summary>
        /// Load and unload notices go only to version listeners, with the remark ids passed
        /// alongside.
        /// </summary>
        public void OnModelPartLoaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
        {
            foreach (var versionsUpdater in _versionUpdaterListeners.GetListeners())
            {
                versionsUpdater.OnModelPartLoaded(modelPartInfo, remarks);
            }
        }

        public void OnModelPartUnloaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
        {
            foreach (var versionsUpdater in _versionUpdaterListeners.GetListeners())
            {
                versionsUpdater.OnModelPartUnloaded(modelPartInfo, remarks);
            }
        }

        /// <summary>
        /// Placement, access, scaling and local-origin changes each have their own method, and all
        /// of them dispatch to node listeners only.
        /// </summary>
        public void OnModelPartPlacementChanged(IModelPartInfo modelPartInfo, ModelPartPlacement placement)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.OnModelPartPlacementChanged(modelPartInfo, placement);
            }
        }

        public void OnModelPartAccessChanged(IModelPartInfo modelPartInfo, AccessLevel access)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.OnModelPartAccessChanged(modelPartInfo, access);
            }
        }

        public void OnModelPartScalingChanged(IModelPartInfo modelPartInfo, double scaling)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.OnModelPartScalingChanged(modelPartInfo, scaling);
            }
        }

        public void OnModelPartLocalOriginChanged(IModelPartInfo modelPartInfo, Vector3d localOrigin)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.OnModelPartLocalOriginChanged(modelPartInfo, localOrigin);
            }
        }

        /// <summary>
        /// SetColor and ClearColors both reach node listeners with the caller's id sequence.
        /// </summary>
        public void SetColor(IEnumerable<IfcNodeId> ids, Color color)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.SetColor(ids, color);
            }
        }

        public void ClearColors(IEnumerable<IfcNodeId> ids)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.ClearColors(ids);
            }
        }

        /// <summary>
        /// Remarks arrive as IDataObject lists for one model part, while DeleteRemarks carries only
        /// their Guids.
        /// </summary>
        public void AddOrUpdateRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> remarks)
        {
            foreach (var remarksUpdater in _remarksListeners.GetListeners())
            {
                remarksUpdater.AddOrUpdateRemarks(modelPartInfo, remarks);
            }
        }

        public void DeleteRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> remarks)
        {
            foreach (var remarksUpdater in _remarksListeners.GetListeners())
            {
                remarksUpdater.DeleteRemarks(modelPartInfo, remarks);
            }
        }

        /// <summary>
        /// Dispatched to node listeners, not to remark listeners.
        /// </summary>
        public void UpdateRemarksVisibility(IEnumerable<IfcNode> nodes, bool onUnloadModelPart)
        {
            foreach (var nodesUpdater in _nodesUpdaterListeners.GetListeners())
            {
                nodesUpdater.UpdateRemarksVisibility(nodes, onUnloadModelPart);
            }
        }

        /// <summary>
        /// Relations follow the same pattern as remarks, add/update by object and delete by Guid,
        /// on their own list.
        /// </summary>
        public void AddOrUpdateRelations(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> relations)
        {
            foreach (var relationsListener in _relationsListeners.GetListeners())
            {
                relationsListener.AddOrUpdateRelations(modelPartInfo, relations);
            }
        }

        public void DeleteRelations(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> relations)
        {
            foreach (var relationsListener in _relationsListeners.GetListeners())
            {
                relationsListener.DeleteRelations(modelPartInfo, relations);
            }
        }

        /// <summary>
        /// Only issue listeners receive this call.
        /// </summary>
        public void UpdateIssues(IEnumerable<IfcNode> nodes)
        {
            foreach (var issuesListener in _issuesListeners.GetListeners())
            {
                issuesListener.UpdateIssues(nodes);
            }
        }

        /// <summary>
        /// Releases nothing: listeners stay registered after Dispose until UnsubscribeAll runs or
        /// they are collected.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Search-panel notifications use their own list, so node listeners never receive them.
        /// </summary>
        public void SearchServiceUpdated(IModelSearchServiceEx service)
        {
            foreach (var searchPanelUpdater in _searchPanelListeners.GetListeners())
            {
                searchPanelUpdater.SearchServiceUpdated(service);
            }
        }

        public void ModelPartStateUpdated(ModelPartsState state)
        {
            foreach (var searchPanelUpdater in _searchPanelListeners.GetListeners())
            {
                searchPanelUpdater.ModelPartStateUpdated(state);
            }
        }

        /// <summary>
        /// Sent to remark listeners with the ids of the unloaded nodes.
        /// </summary>
        public void CleanRemarks(IEnumerable<IfcNodeId> nodesUnloaded)
        {
            foreach (var remarksUpdater in _remarksListeners.GetListeners())
            {
                remarksUpdater.CleanRemarks(nodesUnloaded);
            }
        }
    }

    /// <summary>
    /// Stores untyped WeakReference objects; the type check against T happens when the list is
    /// read.
    /// </summary>
    public class Listener<T>
    {
        public void Subscribe(T listener)
        {
            // Duplicates are allowed: subscribing the same instance twice makes it receive each
            // notification twice.
            _listeners.Add(new WeakReference(listener));
        }

        public void Unsubscribe(T listener)
        {
            // Matching is by reference: the listener is cast to object and compared with each
            // entry's Target.
            _listeners.RemoveAll(x => (object)listener == x.Target);
        }

        public IEnumerable<T> GetListeners()
        {
            var list = new List<T>();
            // Iterates a copy because dead entries are removed from _listeners inside the loop.
            foreach (var weakReference in _listeners.ToArray())
            {
                // A collected target reads as null and fails the pattern, so its entry is dropped.
                // A subscribed null listener is dropped the same way.
                if (weakReference.Target is T t)
                    list.Add(t);
                else
                    _listeners.Remove(weakReference);
            }

            // Returns a fresh list, so callers can enumerate it while subscriptions change.
            return list;
        }

        public void UnsubscribeAll()
        {
            _listeners.Clear();
        }

        private readonly List<WeakReference> _listeners = new List<WeakReference>();
    }

}
