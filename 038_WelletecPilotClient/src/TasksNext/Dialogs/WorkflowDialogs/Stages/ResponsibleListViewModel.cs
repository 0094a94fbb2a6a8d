/*
 * Adapts the task participants list for choosing responsible persons. It reuses the base list,
 * autocomplete and item handling, and changes only the input hint and the selector dialog opened
 * from it. The department id given to the constructor becomes the base's RootDepartmentId, which
 * is passed on to both autocomplete and the selector.
 */
using System.Linq;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages
{
    /// <summary>
    /// Измненения только в конструкторе и выборе ответственных, чтобы при выборе ответственного
    /// не устанавливался срок и тип срока
    /// </summary>
    public class ResponsibleListViewModel : TaskParticipantsViewModel
    {
        public ResponsibleListViewModel(IOrgUnitItemsCollection orgUnitItemsCollection, IObjectCardViewModelContext viewModelContext,
            bool allowShowingCurrentPerson, OrgUnitAttributeConfiguration attributeConfiguration, int executorDepartmentId) :
            base(orgUnitItemsCollection, viewModelContext, allowShowingCurrentPerson, attributeConfiguration, executorDepartmentId)
        {
        }

        public override string ShowExecutorListCommandHint => Properties.Resources.ResponsibleListHint;

        /// <summary>
        /// Falls back in order: the instant hint, then the configured hint, then the
        /// responsible-name resource. The base property skips the first step.
        /// </summary>
        public override string NewOrgUnitItemInputHint
        {
            get
            {
                return InstantNewOrgUnitItemInputHint ?? _attributeConfiguration.InputHint ??
                       Properties.Resources.EnterResponsibleNameHint;
            }
        }

        /// <summary>
        /// Only TaskExecutorItem entries are carried over as preselected items. Select is lazy, so
        /// the sequence reflects the list at the time the selector enumerates it. This uses the
        /// plain OrgUnitSelectorViewModel with the responsible caption, in place of the base's
        /// executors selector.
        /// </summary>
        protected override IOrgUnitSelectorViewModel CreateExecutorSelectorViewModel()
        {
            var selectedExecutorItems = OrgUnitItems.OfType<TaskExecutorItem>()
                .Select(x => new ExecutorItemInfo(x.PositionId, x.Deadline, x.IsRelativeDeadline));

             return new OrgUnitSelectorViewModel(_context, selectedExecutorItems, _attributeConfiguration, RootDepartmentId)
             {
                 TitleCore = Properties.Resources.TaskResponsibleDialogCaption
             };
        }
    }
}
