/*
 * Contract for the main view model. It covers project and model part lifecycle notifications,
 * compare-mode highlighting and visibility by BimDiffKind, remark history and visibility, and part
 * placement. It also gives access to the render view model and to the search, viewpoint,
 * collision, objects tree, coordination model and version services, and it extends IComparer.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Dialogs;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.BimViewer.Viewer.Viewpoints;

namespace Welletec.Pilot.BimViewer.Viewer.MainView
{
    public interface IMainViewModel : IComparer
    {
        IDialogService DialogService { get; }
        /// <summary>
        /// Reports whether a project is loading, alongside the OnProjectLoading and OnProjectLoaded
        /// notifications.
        /// </summary>
        bool IsProjectLoadingInProgress { get; }
        void OnProjectLoaded();
        void OnProjectLoading();
        void OnProjectUnloaded();
        void UnloadAll();
        /// <summary>
        /// Loading, unloading and property updates are each keyed by model part Guid.
        /// </summary>
        void OnModelPartLoadingRequested(Guid modelPartId);
        void OnModelPartUnloadingRequested(Guid modelPartId);
        void OnModelPartPropertiesUpdated(Guid modelPartId);
        void OnCompareCancelled();
        void ToggleNodesHighlighting(bool highlighted, BimDiffKind color);
        void ToggleNodesVisibility(bool isVisible, BimDiffKind color);
        /// <summary>
        /// Takes a node and the revision to start from and returns a sequence of IfcNode.
        /// </summary>
        IEnumerable<IfcNode> GetHistoryIfRemarkIsOutdated(IfcNodeId nodeId, DateTime revisionFrom);
        void UpdateModelPartPlacement(Guid modelPartId, ModelPartPlacement placement);
        RenderViewerViewModel RenderViewerViewModel { get; }
        ISearchItemsService SearchItemsService { get; }
        ISearchSetReferencesSolver SearchSetReferencesSolver { get; }
        IViewpointsService ViewpointsService { get; }
        ICollisionsJournalsService CollisionsJournalsService { get; }
        IObjectsTree ObjectsTree { get; }
        ICoordinationModel CoordinationModel { get; }
        IVersionController VersionController { get; }
        /// <summary>
        /// onUnloadModelPart separates calls made while a model part is being unloaded from other
        /// calls.
        /// </summary>
        void SetRemarksVisibility(IEnumerable<IfcNode> nodes, bool onUnloadModelPart);
    }
}
