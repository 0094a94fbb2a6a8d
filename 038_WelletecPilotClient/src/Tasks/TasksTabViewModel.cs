/*
 * Hosts the task viewer as a tab and forwards clearing, reconnecting, activation, default values
 * and task display to one TaskViewerViewModel. The constructor sets the tab title, builds the
 * viewer, then restores saved settings into this object. GetTabState returns null, while
 * ApplyTabState and NavigateTo both end in showing a task by its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks
{
    [Obsolete]
    internal class TasksTabViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose, ISupportSettingsSerialization
    {
        private readonly TaskViewerViewModel _taskViewerViewModel;

        public TasksTabViewModel(IViewModelContext viewModelContext, ITitleChangeProvider titleChangeProvider,
            IMultiSelectManager multiSelectManager)
        {
            titleChangeProvider.ChangeTitle(Icons.Instance.TasksIcon, LocalizationResources.Tasks, string.Empty);
            _taskViewerViewModel = new TaskViewerViewModel(viewModelContext, multiSelectManager, titleChangeProvider);
            // Restore is given this object only once the viewer field is set, so FillDefaultValues
            // can forward to it.
            SettingsSerializer.Current.Restore(this);
        }

        public TaskViewerViewModel TaskViewerViewModel => _taskViewerViewModel;

        public bool CanClose(Action bringIntoView)
        {
            return true;
        }

        public void Clear(bool isClose = false)
        {
            _taskViewerViewModel.Clear(isClose);
        }

        public void NotifyOrgUnitChanged()
        {
        }

        public void OnLocationChanged() { }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            // Only the context reaches the viewer; the multiSelectManager argument is not passed
            // on.
            _taskViewerViewModel.Reconnect(context);
        }

        public bool CloseOnReconnect() { return true; }

        public TabS GetTabState()
        {
            return null;
        }

        public void ApplyTabState(TabS state)
        {
            // The first selected item must be a non-empty Guid: a null Selection, an empty list, a
            // non-Guid first item or Guid.Empty all leave the viewer unchanged.
            if (state.Selection?.List.FirstOrDefault() is Guid guid && guid != Guid.Empty)
            {
                _taskViewerViewModel.ShowTask(guid);
            }
        }

        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            // Only task targets are handled here; any other target type returns false without
            // touching the viewer.
            if (navigationTarget.Type != NavTargetType.Task || _taskViewerViewModel == null)
                return false;

            _taskViewerViewModel.ShowTask(navigationTarget.ObjectId);
            return true;
        }

        public void SetIsActive(bool isActive)
        {
            _taskViewerViewModel?.SetIsActive(isActive);
        }

        public string UniqueName => "TaskTabViewModel";

        public override string ToString()
        {
            return "AUIDTasksTab";
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            _taskViewerViewModel.FillDefaultValues(defaultValuesByName);
        }

        public void ShowTask(Guid taskId)
        {
            _taskViewerViewModel.ShowTask(taskId);
        }
    }
}
