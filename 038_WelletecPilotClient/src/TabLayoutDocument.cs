/*
 * Defines the docked document that wraps a TabView, plus the view model for the new-tab page.
 * TabLayoutDocument carries title, version and icon, updated together through ChangeTitle, and
 * raises a change notification for IsInCompare so bindings can follow compare mode.
 * NewTabViewModel builds two dashboard view models, one for objects and one for tasks, that share
 * one properties object and one node behavior factory, and exposes the command groups. Its tab
 * lifecycle members either do nothing or return fixed answers, so the tab keeps no state and is
 * closed on reconnect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Commands;

using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace Welletec.Pilot.Client
{
    public class TabLayoutDocument : LayoutDocument, ITabTitleChangeProvider, ITab
    {
        public TabLayoutDocument(TabView tabView, ImageSource icon, string title, string version)
        {
            Content = tabView;
            Title = title;
            Version = version;
            this.IconSource = icon;
        }

        public void ChangeTitle(ImageSource icon, string title, string version)
        {
            Title = title;
            Version = version;
            IconSource = icon;
        }

        private bool _isInCompare;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsInCompare
        {
            get
            {
                return _isInCompare;
            }
            set
            {
                _isInCompare = value;
                RaisePropertyChanged("IsInCompare");
            }
        }

        public override string ToString() => Title;

        /// <summary>
        /// Explicit ITab members that forward to the document's own Title and Version, so both
        /// views of the tab always agree.
        /// </summary>
        string ITab.Title => Title;
        string ITab.Version => Version;
    }

    internal class NewTabViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose
    {
        private readonly IDictionary<Guid, NewTabCommandGroup> _commandGroups;

        public NewTabViewModel(
            IDictionary<Guid, NewTabCommandGroup> commandGroups,
            IViewModelContext viewModelContext,
            IDashboardNavigation objectNavigation,
            IDashboardNavigation taskNavigation)
        {
            _commandGroups = commandGroups;
            var objectViewModelFactory = new ObjectDashboardNodeViewModelFactory();
            var taskViewModelFactory = new TasksDashboardNodeViewModelFactory();
            var nodeViewModelBehaviorFactory = TreeNodeViewModelBehavior.Factory;
            // One properties instance is shared by both dashboards. The type filter gets the
            // repository through a lambda, so it reads viewModelContext.Context when the filter
            // runs rather than at construction.
            var properties = new ObjectsViewProperties(
                new ListViewTypeFilter(() => viewModelContext.Context.GetRepository()),
                true,
                null);
            ObjectsViewModel = new ObjectsDashboardViewModel(
                viewModelContext,
                viewModelContext.NewTabDashboardService.ObjectsProvider,
                objectViewModelFactory,
                nodeViewModelBehaviorFactory,
                properties,
                objectNavigation);
            TasksDashboardViewModel = new ObjectsDashboardViewModel(viewModelContext,
                viewModelContext.NewTabDashboardService.TasksProvider,
                taskViewModelFactory,
                nodeViewModelBehaviorFactory,
                properties,
                taskNavigation);
        }

        public ObjectsDashboardViewModel ObjectsViewModel { get; }

        public ObjectsDashboardViewModel TasksDashboardViewModel { get; }

        /// <summary>
        /// Reads the dictionary's Values on each access, so this reflects the dictionary passed to
        /// the constructor rather than a snapshot of it.
        /// </summary>
        public IEnumerable<NewTabCommandGroup> CommandGroups => _commandGroups.Values;

        public void Clear(bool isClose) { }

        public void NotifyOrgUnitChanged() { }

        public void OnLocationChanged() { }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager) { }

        /// <summary>
        /// Reconnect does nothing and this returns true, so the new-tab page is closed on reconnect
        /// rather than rebound to the new context.
        /// </summary>
        public bool CloseOnReconnect() => true;

        /// <summary>
        /// Returns null because the page has no state to save, which is also why ApplyTabState
        /// ignores its argument.
        /// </summary>
        public TabS GetTabState() => null;

        public void ApplyTabState(TabS state) { }

        public bool NavigateTo(NavigationTarget navigationTarget) => false;

        public void SetIsActive(bool isActive) { }

        public bool CanClose(Action bringIntoView) => true;

        public override string ToString() => "AUIDNewTab";
    }
}
