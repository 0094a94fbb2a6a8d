/*
 * Command surface of the main view. It offers viewer commands for zoom, clipping, visibility,
 * loading and reports. It also answers queries about the current selection, compare mode and
 * collision mode, and gives access to the repository, service provider and viewer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelViewer;
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.MainView
{
    public interface IMainCommandSource
    {
        IObjectsRepository Repository { get; }
        /// <summary>
        /// Typed as the concrete ToggleDelegateCommand, unlike the two clip commands below, which
        /// use IToggleDelegateCommand.
        /// </summary>
        ToggleDelegateCommand ToggleVersionsVisibilityCommand { get; }
        bool CancelNewRemarkMode();
        IToggleDelegateCommand ToggleAddClipPlaneModeCommand { get; }
        IToggleDelegateCommand ToggleAddClipBoxCommand { get; }
        System.Windows.Input.ICommand ZoomToFitSelectedCommand { get; }
        System.Windows.Input.ICommand ZoomToFitCommand { get; }
        System.Windows.Input.ICommand OpenSourceFileLocationCommand { get; }
        System.Windows.Input.ICommand BuildReportCommand { get; }
        System.Windows.Input.ICommand IsolateSelectedCommand { get; }
        System.Windows.Input.ICommand ResetHiddenNodesCommand { get; }
        System.Windows.Input.ICommand HideAllButSelectedNodeCommand { get; }
        System.Windows.Input.ICommand HideSelectedNodesCommand { get; }
        System.Windows.Input.ICommand ShowSelectedNodesCommand { get; }
        System.Windows.Input.ICommand CopyLinkCommand { get; }
        System.Windows.Input.ICommand RebuildModelPartsCommand { get; }
        System.Windows.Input.ICommand UnloadSelectedCommand { get; }
        System.Windows.Input.ICommand LoadSelectedCommand { get; }
        IPilotServiceProvider ServiceProvider { get; }
        bool IsNoObjectSelected();
        bool CanBuildReport();
        /// <summary>
        /// Returns SelectionContext flags, so one call can report several traits at once, for
        /// example model parts and unloaded items together.
        /// </summary>
        SelectionContext GetSelectionContext();
        bool IsInCompareMode { get; }
        bool IsInCollisionDetectorMode { get; }
        List<IssueItem> IssuesForSelectedNode { get; }
        System.Windows.Input.ICommand ShowIssueItemCommand { get; }
        /// <summary>
        /// Selected objects come back as IModelElementId, while GetModelPart looks up a part's
        /// IDataObject by Guid.
        /// </summary>
        IReadOnlyList<IModelElementId> GetSelectedObjects();
        IDataObject GetModelPart(Guid modelPartId);
        IModelViewer GetViewer();
    }
}
