/*
 * Backs the task's responsible field, which depends on the executor attribute read from the card's
 * attribute source. It is shown only when that executor resolves to an org unit that is not a
 * position. When it starts without a value, it preselects the executor's boss children. List edits
 * are stored back as an array of position ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard.CardControlViewModels
{
    // ! TaskResponsible = responsible persone(s) 
    class TaskResponsibleCardControlViewModel : BaseOrgUnitCardControlViewModel<TaskParticipantsViewModel>
    {
        public TaskResponsibleCardControlViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, object initValue, bool isReadOnly,
            IObjectCardViewModelContext viewModelContext, IObjectCardAutoFill autoFill, IAttributeValueChangedNotifier attributeValueChangedNotifier, 
            IChildDialogOpenOwner childDialogOpenOwner, bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, null, viewModelContext, autoFill, attributeValueChangedNotifier,
            childDialogOpenOwner, new OrgUnitSelectorViewModelFactory(), editMode)
        {
            ItemsListViewModel.IsReadonly = isReadOnly;
            if (initValue == null)
                InitEmptyResponsible();
        }

        /// <summary>
        /// The card reads this right after construction and drops the control when it is false.
        /// </summary>
        public bool ShowOnCard => CheckExecutor();

        private bool CheckExecutor()
        {
            var executorOrgUnit = GetExecutorOrgUnit();
            // A missing executor or a single position hides the control; departments and other
            // kinds show it.
            if (executorOrgUnit == null || executorOrgUnit.Kind == OrgUnitKind.Position)
                return false;

            return true;
        }

        private int? GetExecutorAttrValue()
        {
            InitAttrsSource.TryGetValue("executor", out var executorAttrValue);
            // Null only when the key, its value or its array is missing. An empty array gives
            // FirstOrDefault 0, not null, so unit 0 is then looked up.
            return executorAttrValue?.ArrayIntValue?.FirstOrDefault();
        }

        private INOrganisationUnit GetExecutorOrgUnit()
        {
            var attr = GetExecutorAttrValue();
            return attr == null ? null : Repository.GetOrganisationUnit(attr.Value);
        }

        private void InitEmptyResponsible()
        {
            var executorOrgUnit = GetExecutorOrgUnit();
            if (executorOrgUnit == null)
                return;

            // Keeps the executor's children that are bosses and not deleted. For example, children
            // 5 (boss) and 6 give [5]; with no live boss, the value becomes null.
            var heads = executorOrgUnit.Children.Select(o => Repository.GetOrganisationUnit(o)).Where(o => o.IsBoss && !o.IsDeleted).Select(h => h.Id).ToArray();
            var val = heads.Any() ? heads : null;
            SetValue(val);
        }

        protected override void OnExecutorCollectionItemsCollectionChanged(object sender, EventArgs e)
        {
            var executors = ItemsListViewModel.OrgUnitItems.Select(x => x.PositionId).ToArray();
            var val = executors.Any() ? executors : null;
            // Same id collection as the executor control, but it calls SetValue directly, without
            // a reentrancy guard and without a follow-up reload.
            SetValue(val);
        }

        protected override TaskParticipantsViewModel CreateItemsListViewModel()
        {
            // The executor id, or 0 when there is none, is passed to the list as its head.
            return new ResponsibleListViewModel(null, _viewModelContext, true,
                Attribute.ParsedConfiguration().OrgUnitAttributeConfiguration, GetExecutorAttrValue() ?? 0);
        }
    }
}
