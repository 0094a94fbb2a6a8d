/*
 * Dialog view model for choosing task auditors. It builds on the executors selector but keeps its
 * own collection of auditor view models, one per selected position. Adding a position that is
 * already present does nothing. Both adding and removing notify the checked list and set the
 * changed flag. Whether the dialog started empty, together with that flag, decides when it can be
 * submitted.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.AuditorItems;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using OrganisationUtils = Welletec.Pilot.Core.OrganisationUtils;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskAuditors
{
    class NextTaskAuditorsSelectorViewModel : NextTaskExecutorsSelectorViewModel
    {
        /// <summary>
        /// Passes null and 0 to the base constructor and fills the auditors from
        /// existingExecutorItems instead; a null sequence leaves the dialog empty.
        /// </summary>
        public NextTaskAuditorsSelectorViewModel(IContextWrapper context, IEnumerable<AuditorExecutorItemInfo> existingExecutorItems, OrgUnitAttributeConfiguration attributeConfiguration) : base(context, null, attributeConfiguration, 0)
        {
            _executors = new System.Collections.ObjectModel.ObservableCollection<OrgUnitItemViewModel>();
            if (existingExecutorItems != null)
            {
                foreach (var executorItem in existingExecutorItems)
                {
                    _checkedPositionsList.Add(executorItem.PositionId);
                    var position = _repository.GetOrganisationUnit(executorItem.PositionId);
                    var person = _repository.GetPersonOnOrganisationUnit(position.Id);
                    var displayName = OrganisationUtils.GetTitle(position, person);

                    var executorViewModel = new NextTaskAuditorViewModel(executorItem.PositionId, _repository, this);
                    _executors.Add(executorViewModel);
                }
            }

            // The dialog counts as new when nothing was preloaded, and in that case CanSubmit
            // requires any selection.
            _isNew = !_checkedPositionsList.Any();
            NotifyOfCheckedListChanged();
            // Cleared after the initial load so that the preloaded auditors by themselves do not
            // count as a change.
            _isDataChanged = false;
        }

        public override bool CanSelectAllChildren
        {
            get { return true; }
        }

        public override string TitleCore
        {
            get
            {
                return Resources.TaskAuditorsDialogCaption;
            }
        }

        protected override string SelectorDialogHintCore
        {
            get { return Resources.SetTaskAuditorHelpText; }
        }

        /// <summary>
        /// Builds a depth-first list of every descendant id, each child followed by its own
        /// subtree. For unit 1 with children 2 and 3, where 2 has child 4, the result is 2, 4, 3.
        /// </summary>
        private List<int> GetChildren(int id)
        {
            var list = new List<int>();
            var children = _repository.GetOrganisationUnit(id).Children;
            foreach (var child in children)
            {
                list.Add(child);
                if (_repository.GetOrganisationUnit(child).Children.Count > 0)
                    list.AddRange(GetChildren(child));
            }
            return list;
        }

        protected override bool CanSubmit()
        {
            // A new dialog needs at least one selected position; an existing one needs some add or
            // remove since loading.
            return IsNew
                ? IsAnyPositionSelected()
                : _isDataChanged;
        }

        protected override void AddSelectedPosition(int positionId, System.Nullable<System.DateTime> deadline = null)
        {
            // A position already in the list returns here without notifying or flagging a change.
            if (_executors.Any(x => x.PositionId == positionId))
                return;

            NotifyOfCheckedListChanged();
            var executor = new NextTaskAuditorViewModel(positionId, _repository, this);
            _executors.Add(executor);
            _isDataChanged = true;
        }

        protected override void RemoveSelectedPosition(int positionId)
        {
            NotifyOfCheckedListChanged();
            // If no auditor matches, FirstOrDefault gives null and Remove returns false, yet the
            // data is still flagged as changed.
            var executorToRemove = _executors.FirstOrDefault(x => x.PositionId == positionId);
            _executors.Remove(executorToRemove);
            _isDataChanged = true;
        }
    }
}
