/*
 * Backs the position-picker dialog that chooses task executors, keeping an observable list of
 * TaskExecutorViewModel entries that the base selector reads as its selected positions. The
 * constructor loads existing items with titles from the repository. Later picks and removals go
 * through AddSelectedPosition and RemoveSelectedPosition, and each edit sets the changed flag.
 * CanSubmit lets an existing list be saved once it has changed, and a new list once
 * IsAnyPositionSelected finds that every chosen position or department has a boss among its child
 * units.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors
{
    public class TaskExecutorsSelectorViewModel : PositionsSelectorViewModelBase
    {
        /// <summary>
        /// When false, every entry gets null as its relative-deadline flag. When true, loaded
        /// entries keep their stored flag and new picks start at false.
        /// </summary>
        protected readonly bool _allowRelativeDeadline;
        /// <summary>
        /// True when the selector opened with no existing items. It switches CanSubmit between the
        /// change check and the boss check.
        /// </summary>
        protected bool _isNew;
        protected ObservableCollection<TaskExecutorViewModel> _executors;

        /// <summary>
        /// The view argument is ignored; relative deadlines stay off and the root id stays 0.
        /// </summary>
        public TaskExecutorsSelectorViewModel(IContextWrapper context, PositionsSelectorView view, IEnumerable<ExecutorItemInfo> existingExecutorItems)
            : this(context, existingExecutorItems, false)
        {
        }

        public TaskExecutorsSelectorViewModel(IContextWrapper context, IEnumerable<ExecutorItemInfo> existingExecutorItems, bool allowRelativeDeadline = false, int rootId = 0) 
            : base(context.GetRepository(), rootId)
        {
            _allowRelativeDeadline = allowRelativeDeadline;
            _executors = new ObservableCollection<TaskExecutorViewModel>();
            if (existingExecutorItems != null)
            {
                foreach (var executorItemInfo in existingExecutorItems)
                {
                    _checkedPositionsList.Add(executorItemInfo.PositionId);
                    var orgUnit = _repository.GetOrganisationUnit(executorItemInfo.PositionId);
                    var name = OrganisationUtils.GetTitle(orgUnit, _repository.GetPersonOnOrganisationUnit(orgUnit.Id));
                    var info = new TaskExecutorViewModel(executorItemInfo.PositionId, name, executorItemInfo.Deadline,
                        _allowRelativeDeadline ? executorItemInfo.IsRelativeDeadline : null, this);
                    _executors.Add(info);
                }
            }
            _isNew = !_checkedPositionsList.Any();
            NotifyOfCheckedListChanged();
            _isDataChanged = false;
        }

        public virtual string SelectorDialogHint => LocalizationResources.SetTaskExecutorsHelpText;

        public override bool IsNew => _isNew;

        /// <summary>
        /// Hands back the live collection, so the base selector sees additions and removals at
        /// once.
        /// </summary>
        protected override IList GetSelectedPositions()
        {
            return _executors;
        }

        public IEnumerable<TaskExecutorViewModel> Executors => _executors;

        /// <summary>
        /// Looks up the title in the repository and delegates to the overload that takes a display
        /// name, which skips positions already present.
        /// </summary>
        protected override void AddSelectedPosition(int positionId, DateTime? deadline = null)
        {
            var orgUnit = _repository.GetOrganisationUnit(positionId);
            AddSelectedPosition(positionId, OrganisationUtils.GetTitle(orgUnit, _repository.GetPersonOnOrganisationUnit(orgUnit.Id)), deadline);
        }

        protected virtual void AddSelectedPosition(int positionId, string positionDisplayName, DateTime? deadline = null)
        {
            if (_executors.Any(x => x.PositionId == positionId))
                return;

            var info = new TaskExecutorViewModel(positionId, positionDisplayName, deadline,
                _allowRelativeDeadline ? false : null, this);
            _executors.Add(info);
            _isDataChanged = true;
        }

        protected override void RemoveSelectedPosition(int positionId)
        {
            // Finds the entry by position id; the changed flag is set whether or not an entry
            // matched.
            var removingExecutor = _executors.FirstOrDefault(x => x.PositionId == positionId);

            _executors.Remove(removingExecutor);
            _isDataChanged = true;
        }

        protected override bool CanSubmit()
        {
            if (!IsNew)
                return _isDataChanged;
            return IsAnyPositionSelected();
        }

        /// <summary>
        /// Returns false with no message when nothing is selected. Otherwise groups are skipped,
        /// and a position or department passes only if one of its child units is a boss. For
        /// example, children [Engineer, Head with IsBoss] pass, while [Engineer] alone fails, stops
        /// the loop and shows the NoBossInDepartment message.
        /// </summary>
        protected override bool IsAnyPositionSelected()
        {
            if (!(SelectedPositions?.Count > 0))
            {
                InfoMessage = null;
                return false;
            }

            var result = true;

            foreach (var executorItem in _executors)
            {
                var orgUnit = _repository.GetOrganisationUnit(executorItem.PositionId);
                if (orgUnit.Kind == OrgUnitKind.Group)
                    continue; // условие выполняется для должностей и департаментов. В отчётах-группах руководителей нет

                var missingBossInSomeDepartment = orgUnit.Children.Select(child => _repository.GetOrganisationUnit(child)).Any(childOrgUnit => childOrgUnit.IsBoss);
                if (missingBossInSomeDepartment)
                    continue;

                result = false;
                InfoMessage = LocalizationResources.NoBossInDepartment;
                break;
            }

            if (result)
                InfoMessage = null;

            return result;
        }
    }
}
