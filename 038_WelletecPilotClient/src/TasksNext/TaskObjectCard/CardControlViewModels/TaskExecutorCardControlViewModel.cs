/*
 * Backs the task card's executor field with an org-unit list. The stored value is an int array of
 * org-unit ids, which SetValue loads into a TaskParticipantsViewModel. When that list changes, the
 * handler writes the items' position ids back as the value and asks the card to rebuild its
 * responsible control. Both directions run through one shared reentrancy boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard.CardControlViewModels
{
    class TaskExecutorCardControlViewModel : BaseOrgUnitCardControlViewModel<TaskParticipantsViewModel>
    {
        /// <summary>
        /// Shared by SetValue and the list-change handler, so the list reload and the value
        /// write-back pass through the same guard.
        /// </summary>
        private readonly ReentrancyBoundary _boundary = new ReentrancyBoundary();

        public TaskExecutorCardControlViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, object initValue, bool isReadOnly,
            InheritedAttributeInfo inheritedAttributeInfo, IObjectCardViewModelContext viewModelContext, ITaskObjectCardAutoFill autoFill, 
            IAttributeValueChangedNotifier attributeValueChangedNotifier, IChildDialogOpenOwner childDialogOpenOwner, bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, inheritedAttributeInfo, viewModelContext, autoFill, attributeValueChangedNotifier,
            childDialogOpenOwner, new OrgUnitSelectorViewModelFactory(), editMode)
        {
            ItemsListViewModel.IsReadonly = isReadOnly;
            SetValue(initValue);

            // Subscribed only after the initial SetValue, so executor changes raised while the
            // first value loads do not reach this handler.
            ItemsListViewModel.ExecutorChanged += OnStageViewModelUpdated;
        }

        public override void SetValue(object value)
        {
            base.SetValue(value);

            _boundary.NoReentrancy(() =>
            {
                // Anything that is not an int array, null included, loads an empty list.
                var executors = value as int[] ?? new int[0];
                ItemsListViewModel.LoadOrgUnits(executors, true);
            });
        }

        private void OnStageViewModelUpdated(object sender, EventArgs e)
        {
            OnExecutorCollectionItemsCollectionChanged(null, null);
        }

        protected override TaskParticipantsViewModel CreateItemsListViewModel()
        {
            var headOrgUnitId = 0;
            var selectedIds = Value as int[] ?? new int[0];
            // An empty selection gives FirstOrDefault 0, which is looked up like any other id. If
            // the value is [42] and unit 42 is a department, the list is headed by 42; if 42 is a
            // position, the head id stays 0.
            var selectedOrgUnit = Repository.GetOrganisationUnit(selectedIds.FirstOrDefault());
            if (selectedOrgUnit.Id != -1 && selectedOrgUnit.Kind == OrgUnitKind.Department)
                headOrgUnitId = selectedOrgUnit.Id;

            return new TaskParticipantsViewModel(null, _viewModelContext, true, Attribute.ParsedConfiguration().OrgUnitAttributeConfiguration, headOrgUnitId);
        }

        protected override void OnExecutorCollectionItemsCollectionChanged(object sender, EventArgs e)
        {
            _boundary.NoReentrancy(() =>
            {
                var executors = ItemsListViewModel.OrgUnitItems.Select(x => x.PositionId).ToArray();
                // An empty list is stored as null, not as an empty array.
                var val = executors.Any() ? executors : null;
                // After raising the change, the card's auto-fill is cast to
                // ITaskObjectCardAutoFill. The card is asked to rebuild the responsible control
                // with a null initial value, which makes the new control run its empty-value
                // initialization.
                RaiseValueChangedAndSetValue(val);
                ((ITaskObjectCardAutoFill)_cardAutoFill).ReloadResponsibleControl(null);
            });
        }
    }
}
