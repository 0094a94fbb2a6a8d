/*
 * List viewer that selects nodes by id, tracks the current parent and the selection, navigates to
 * targets and versions, saves and restores list view state as Guid selections, and receives
 * multi-select, tabs and compare services through setter methods. It raises events for selection
 * changes, save-as-image progress, parent changes and preview navigation.
 */
using System;
using Welletec.Pilot.Client.Compare;
using Welletec.Pilot.Client.Controls.Navigation;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.Client.Controls
{
    public interface IObjectListViewerViewModel : ISelectNode
    {
        /// <summary>
        /// Set after construction, like the tabs service and the compare variables below.
        /// </summary>
        void SetMultiSelectManager(IMultiSelectManager multiSelectManager);

        event EventHandler<SelectedNodesChangedEventArgs> SelectedNodesChanged;

        event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged;

        void ShowNode(NavigationTarget target, bool openIt);

        event EventHandler<CurrentParentChangedEventArgs> CurrentParentChanged;

        event EventHandler<NavigatonPreivewEventArgs> OnPreviewNavigation;
        /// <summary>
        /// Свойство, отражающие текущий выбранный в дереве элемент (например, каталог).
        /// </summary>
        INodeViewModel CurrentParent { get; }

        INodeViewModel SelectedNode { get; }
        INodeViewModel[] SelectedNodes { get; }

        void SetTabsService(ITabsService tabsService);
        /// <summary>
        /// применить
        /// контекст
        /// просмотра
        /// </summary>
        void ApplyListViewState(System.Collections.Generic.IList<Guid> selection);

        /// <summary>
        /// Returns the selection as a list of ids, the same shape that ApplyListViewState accepts.
        /// </summary>
        System.Collections.Generic.List<Guid> GetListViewState();
        bool InContext { get; }

        void NavigateTo(NavigationNodeItem item);

        void SetComparableVariables(ICompareManager compareManager, IComparableTabProvider tabProvider, IModelComparator comparable);

        void SelectVersion(DateTime dateTimeUtc);

        void ClearSelection();
    }
}
