/*
 * Drives the position-picker dialog when choosing task auditors, reusing the executor selector but
 * filling its list with TaskAuditorViewModel entries that carry no deadline. The constructor looks
 * up each existing auditor's position in the repository to get a display title, marks the position
 * as checked and records whether the dialog starts empty. Selection changes arrive through
 * AddSelectedPosition and RemoveSelectedPosition, which keep the auditor list and the changed flag
 * in step. CanSubmit reads that flag or, for a new list, the inherited boss check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskAuditors
{
    class TaskAuditorsSelectorViewModel : TaskExecutorsSelectorViewModel
    {
        /// <summary>
        /// The view argument is not used; construction goes on to the overload below.
        /// </summary>
        public TaskAuditorsSelectorViewModel(IContextWrapper context, PositionsSelectorView view, IEnumerable<AuditorExecutorItemInfo> existingExecutorItems)
            : this(context, existingExecutorItems)
        {
        }

        public TaskAuditorsSelectorViewModel(
            IContextWrapper context,
            IEnumerable<AuditorExecutorItemInfo> existingExecutorItems)
            : base(context, existingExecutorItems, false)
        {
            // A fresh collection is assigned so that every entry built below is a
            // TaskAuditorViewModel without a deadline, replacing the executor entries the base
            // constructor created.
            _executors = new ObservableCollection<TaskExecutorViewModel>();
            if (existingExecutorItems != null)
            {
                foreach (var executorItemInfo in existingExecutorItems)
                {
                    _checkedPositionsList.Add(executorItemInfo.PositionId);
                    var orgUnit = _repository.GetOrganisationUnit(executorItemInfo.PositionId);
                    var name = OrganisationUtils.GetTitle(orgUnit, _repository.GetPersonOnOrganisationUnit(orgUnit.Id));
                    var auditor = new TaskAuditorViewModel(executorItemInfo.PositionId, name, this);
                    _executors.Add(auditor);
                }
            }
            // A list that starts with no checked positions is treated as new. Clearing the changed
            // flag after the notify keeps the initial load from counting as an edit.
            _isNew = !_checkedPositionsList.Any();
            NotifyOfCheckedListChanged();
            _isDataChanged = false;
        }

        public override bool CanSelectAllChildren => true;

        public override string SelectorDialogHint => LocalizationResources.SetTaskAuditorHelpText;

        List<int> GetChildren(int id)
        {
            var result = new List<int>();
            var item = _repository.GetOrganisationUnit(id);
            foreach (var child in item.Children)
            {
                result.Add(child);
                var orgUnit = _repository.GetOrganisationUnit(child);
                if (orgUnit.Children.Count > 0)
                    result.AddRange(GetChildren(child));
            }
            return result;
        }

        protected override bool CanSubmit()
        {
            if (!IsNew)
                return _isDataChanged;
            return IsAnyPositionSelected();
        }

        /// <summary>
        /// Overrides the overload that takes a display name, so any deadline passed in is dropped.
        /// A position already in the list is ignored and leaves the changed flag as it was.
        /// </summary>
        protected override void AddSelectedPosition(int positionId, string positionDisplayName, DateTime? deadline = null)
        {
            if (_executors.Any(x => x.PositionId == positionId))
                return;

            NotifyOfCheckedListChanged();

            var auditor = new TaskAuditorViewModel(positionId, positionDisplayName, this);
            _executors.Add(auditor);
            _isDataChanged = true;
        }

        /// <summary>
        /// Sends the checked-list notification first, then drops the matching auditor and marks the
        /// data as changed.
        /// </summary>
        protected override void RemoveSelectedPosition(int positionId)
        {
            NotifyOfCheckedListChanged();

            var removingExecutor = _executors.FirstOrDefault(x => x.PositionId == positionId);

            _executors.Remove(removingExecutor);
            _isDataChanged = true;
        }
    }

    public class TaskAuditorViewModel : TaskExecutorViewModel
    {
        /// <summary>
        /// Passes null for both the deadline and its relative flag, so an auditor is created
        /// without a deadline.
        /// </summary>
        public TaskAuditorViewModel(int positionId, string positionDisplayName, ISelectedPositionsManager selectedPositionManager) 
            : base(positionId, positionDisplayName, null, null, selectedPositionManager)
        { }
    }
}
