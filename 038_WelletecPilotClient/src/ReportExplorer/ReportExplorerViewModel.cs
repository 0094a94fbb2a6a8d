/*
 * Drives the reports tab: it connects the object list to a report content view, keeps the tab
 * title in step with the list's current folder and selection, and saves and restores the list
 * state with the tab. Moving within the list, an explicit navigation request and closing the tab
 * all first ask the report content whether it can close, so a single refusal blocks each of them.
 * The handlers attached in the constructor stay attached until Clear is called with isClose set.
 */
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.Navigation;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Reports.ReportPreview;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Linq;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Client.ReportExplorer
{
    internal class ReportExplorerViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose
    {
        private readonly CollapsiblePanelViewModel _collapsiblePanelViewModel;
        private readonly ITabTitleChangeProvider _titleChangeProvider;        
        private readonly IObjectListViewerViewModel _objectsListViewerViewModel;
        private readonly ReportContentViewModel _reportContentViewModel;
        /// <summary>
        /// Kept in a field so that the same delegate instance can be detached in Clear.
        /// </summary>
        private readonly EventHandler<NavigatonPreivewEventArgs> _previewNavigationHandler;
  
        public ReportExplorerViewModel(ITabTitleChangeProvider titleChangeProvider, IObjectListViewerViewModel objectList,
            IMultiSelectManager multiSelectManager, IReportExtension2 reportExtension, IReportStorage reportStorage)
        {
            _titleChangeProvider = titleChangeProvider;
            _objectsListViewerViewModel = objectList;
            _objectsListViewerViewModel.SetMultiSelectManager(multiSelectManager);

            titleChangeProvider.ChangeTitle(Icons.Instance.ReportsIcon, Resources.Reports, string.Empty);

            _reportContentViewModel = new ReportContentViewModel(objectList, reportExtension, reportStorage);

            // Sets Cancel to the opposite of CanClose, so a report that refuses to close keeps the
            // list from moving.
            _previewNavigationHandler = (s, a) => a.Cancel = !_reportContentViewModel.CanClose(() => { }, false);
            _objectsListViewerViewModel.OnPreviewNavigation += _previewNavigationHandler;

            _objectsListViewerViewModel.SelectedNodesChanged += ListViewModelSelectedNodesChanged;
            _objectsListViewerViewModel.CurrentParentChanged += OnCurrentParentChanged;

            _collapsiblePanelViewModel = new CollapsiblePanelViewModel(_objectsListViewerViewModel, _reportContentViewModel);
        }

        public CollapsiblePanelViewModel CollapsiblePanelViewModel
        {
            get { return _collapsiblePanelViewModel; }
        }

        /// <summary>
        /// With isClose false, only the shown report is emptied and the tab stays usable. With
        /// true, the three list handlers are detached and the report content is disposed.
        /// </summary>
        public void Clear(bool isClose = false)
        {
            if (!isClose)
            {
                _reportContentViewModel.Content = null;
            }
            else
            {
                _objectsListViewerViewModel.OnPreviewNavigation -= _previewNavigationHandler;
                _objectsListViewerViewModel.SelectedNodesChanged -= ListViewModelSelectedNodesChanged;
                _objectsListViewerViewModel.CurrentParentChanged -= OnCurrentParentChanged;
                _reportContentViewModel.Dispose();
            }
        }

        public void NotifyOrgUnitChanged()
        {
        }

        public void OnLocationChanged()
        {
        }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            _objectsListViewerViewModel.SetMultiSelectManager(multiSelectManager);
            if (_reportContentViewModel != null)
                _reportContentViewModel.Content = null;
        }

        public bool CloseOnReconnect()
        {
            return true;
        }

        /// <summary>
        /// Only the list view state is stored as the selection, and the shown report is not part of
        /// the saved state.
        /// </summary>
        public TabS GetTabState()
        {
            return new TabS
            {
                Selection = GuidListS.FromList(_objectsListViewerViewModel.GetListViewState()),
                TabType = TabType.ReportExplorer
            };
        }

        public void ApplyTabState(TabS state)
        {
            _objectsListViewerViewModel.ApplyListViewState(state.Selection.List);
        }

        /// <summary>
        /// Accepts only report targets, and returns false without moving if the current report
        /// cannot close. The target is handed to the report content only when it carries arguments,
        /// and then the list shows the node.
        /// </summary>
        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            if (navigationTarget.Type != NavTargetType.Report)
                return false;

            if (!_reportContentViewModel.CanClose(null, true))
                return false;

            if (navigationTarget.Args.Any())
                _reportContentViewModel.NavigationTarget = navigationTarget;

            _objectsListViewerViewModel.ShowNode(navigationTarget, false);
            return true;
        }

        public void SetIsActive(bool isActive) { }

        public bool CanClose(Action bringIntoView)
        {
            return _reportContentViewModel.CanClose(bringIntoView, false);
        }

        public override string ToString()
        {
            return "AUIDReportExplorer";
        }
        
        /// <summary>
        /// Uses the parent's title and falls back to the reports caption only when there is no
        /// parent, so unlike the selection handler it does not skip the root.
        /// </summary>
        private void OnCurrentParentChanged(object sender, CurrentParentChangedEventArgs eventArgs)
        {
            var title = _objectsListViewerViewModel.CurrentParent != null ? _objectsListViewerViewModel.CurrentParent.Title : Resources.Reports;
            _titleChangeProvider.ChangeTitle(Icons.Instance.ReportsIcon, title, string.Empty);
        }

        /// <summary>
        /// Picks the title in order of priority: the selected node's title, then a non-root
        /// parent's title, then the reports caption. For example, nothing selected inside a folder
        /// gives the folder title, and nothing selected at the root gives the caption. The path
        /// passed on stays empty.
        /// </summary>
        public void ListViewModelSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            var title = Resources.Reports;
            var icon = Icons.Instance.ReportsIcon;
            var reportPath = string.Empty;
            INodeViewModel currentParent = _objectsListViewerViewModel.CurrentParent;
			if (currentParent != null && !currentParent.IsRoot)
            {
                title = currentParent.Title;
            }
            var selectedNode = _objectsListViewerViewModel.SelectedNode;
            if (selectedNode != null)
            {
                title = selectedNode.Title;
            }
            _titleChangeProvider.ChangeTitle(icon, title, reportPath);
        }
    }
}
