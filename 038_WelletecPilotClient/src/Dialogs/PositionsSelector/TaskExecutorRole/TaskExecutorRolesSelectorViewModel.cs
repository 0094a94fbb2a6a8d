/*
 * Dialog model for picking task executors with roles. Existing role items become
 * TaskExecutorRoleViewModel rows that carry their position, deadline and role. Positions picked
 * later are added as rows with no role. Each row gets this selector as its positions manager, so
 * role and deadline edits call back into it. After loading, the data-changed flag is cleared so
 * only later edits count as changes.
 */
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutorRole
{
    internal class TaskExecutorRolesSelectorViewModel : TaskExecutorsSelectorViewModel
    {
        /// <summary>
        /// Ignores settingsProvider and view, and turns relative deadlines off.
        /// </summary>
        public TaskExecutorRolesSelectorViewModel(IContextWrapper context, ISettingsProvider settingsProvider,
            PositionsSelectorView view, IEnumerable<ExecutorRoleItemInfo> existingExecutorItems)
            : this(context, existingExecutorItems, false)
        {
        }

        public TaskExecutorRolesSelectorViewModel(IContextWrapper context,
            IEnumerable<ExecutorRoleItemInfo> existingExecutorItems, bool allowRelativeDeadline)
            : base(context, existingExecutorItems, allowRelativeDeadline, 0)
        {
            _executors = new ObservableCollection<TaskExecutorViewModel>();

            if (existingExecutorItems != null)
            {
                foreach (ExecutorRoleItemInfo executor in existingExecutorItems)
                {
                    // Each existing position is marked as checked and gets a row titled from its
                    // org unit and the person on it.
                    _checkedPositionsList.Add(executor.PositionId);
                    var positionUnit = _repository.GetOrganisationUnit(executor.PositionId);
                    var defaultDisplayName = OrganisationUtils.GetTitle(positionUnit, _repository.GetPersonOnOrganisationUnit(positionUnit.Id));
                    // The item's relative-deadline flag is kept only when relative deadlines are
                    // allowed; otherwise it is null.
                    var viewModel = new TaskExecutorRoleViewModel(executor.PositionId, defaultDisplayName, executor.Deadline,
                        _allowRelativeDeadline ? executor.IsRelativeDeadline : null, executor.Role, this);
                    _executors.Add(viewModel);
                }
            }

            // A null or empty item list marks the selection as new.
            _isNew = !_checkedPositionsList.Any();

            NotifyOfCheckedListChanged();
            // Cleared after the notification so loading existing items is not reported as a
            // change.
            _isDataChanged = false;
        }

        public IEnumerable<Welletec.Pilot.Common.Role> Roles { get; set; }

        protected override void AddSelectedPosition(int positionId, string positionDisplayName, DateTime? deadline = null)
        {
            // A position that already has a row is ignored, and the data-changed flag is left as
            // it was.
            if (_executors.Any(x => x.PositionId == positionId))
                return;

            // New rows start with no role, and their relative-deadline flag is false when allowed
            // and null otherwise.
            var viewModel = new TaskExecutorRoleViewModel(positionId, positionDisplayName, deadline, _allowRelativeDeadline ? false : null, null, this);
            _executors.Add(viewModel);
            _isDataChanged = true;
        }
    }
}
