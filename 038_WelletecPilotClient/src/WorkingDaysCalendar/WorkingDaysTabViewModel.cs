/*
 * Shows the working days calendar tab: an object list plus a calendar model that is created and
 * initialized once, in the constructor. The tab's saved state is only the list's selection,
 * written by GetTabState and restored by ApplyTabState. Navigation is accepted only for working
 * days calendar targets. Most lifecycle calls are empty, so the tab keeps no other state that
 * needs clearing, and it may always close.
 */
using System;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Client.WorkingDaysCalendar
{
    /// <summary>
    /// Working days calendar tab: the list of the calendars' objects. Its state is the list's
    /// selection, kept as a Calendar tab; a calendar target shows its object in the list.
    /// </summary>
    internal class WorkingDaysTabViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose
    {
        public WorkingDaysTabViewModel(IViewModelContext viewModelContext, ITabTitleChangeProvider titleChangeProvider, IObjectListViewerViewModel objectList, IMultiSelectManager multiSelectManager)
        {
            ObjectListViewerViewModel = objectList;
            // The manager is set again on Reconnect, so the list always works with the current
            // one.
            ObjectListViewerViewModel.SetMultiSelectManager(multiSelectManager);
            CalendarViewModel = new CalendarViewModel(viewModelContext);
            CalendarViewModel.Initialize();
            // The title is the calendar icon and caption, with an empty third argument.
            titleChangeProvider.ChangeTitle(Icons.Instance.WorkingDaysCalendarIcon, Resources.WorkingDaysCalendarCaption, string.Empty);
        }

        public IObjectListViewerViewModel ObjectListViewerViewModel { get; }

        public CalendarViewModel CalendarViewModel { get; }

        public void Clear(bool isClose = false)
        {
        }

        public void NotifyOrgUnitChanged()
        {
        }

        public void OnLocationChanged()
        {
        }

        /// <summary>
        /// Only the multi-select manager is replaced; the given context is not used.
        /// </summary>
        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            ObjectListViewerViewModel.SetMultiSelectManager(multiSelectManager);
        }

        public bool CloseOnReconnect()
        {
            // The tab asks to be closed when the connection is re-established.
            return true;
        }

        public TabS GetTabState()
        {
            return new TabS
            {
                Selection = GuidListS.FromList(ObjectListViewerViewModel.GetListViewState()),
                TabType = TabType.Calendar
            };
        }

        public void ApplyTabState(TabS state)
        {
            // Selection must be set, as GetTabState always does; a state without one fails here.
            ObjectListViewerViewModel.ApplyListViewState(state.Selection.List);
        }

        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            // Returning false reports that this tab does not take the target.
            if (navigationTarget.Type != NavTargetType.WorkingDaysCalendar)
                return false;

            // A target with an empty object id is still accepted, but nothing in the list is
            // shown.
            if (navigationTarget.ObjectId != Guid.Empty)
                ObjectListViewerViewModel.ShowNode(navigationTarget, false);
            return true;
        }

        public void SetIsActive(bool isActive)
        {
        }

        public bool CanClose(Action bringIntoView)
        {
            // Closing needs no confirmation, so bringIntoView is never called.
            return true;
        }

        public override string ToString()
        {
            return Resources.WorkingDaysCalendarCaption;
        }
    }
}
