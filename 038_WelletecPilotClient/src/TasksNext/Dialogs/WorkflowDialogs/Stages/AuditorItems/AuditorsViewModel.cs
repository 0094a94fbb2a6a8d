/*
 * Specialises the task participants view model for auditors. It supplies hint and caption texts
 * for auditors, creates an AuditorExecutorItem for each added org unit, and builds the auditor
 * selector from the positions of the current auditors.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskAuditors;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.AuditorItems
{
    class AuditorsViewModel : TaskParticipantsViewModel
    {
        public AuditorsViewModel(IObjectCardViewModelContext viewModelContext, OrgUnitAttributeConfiguration attributeConfiguration)
            : base(null, viewModelContext, true, attributeConfiguration, 0)
        {
            DisplayNamesOfAuditors = new ObservableCollection<string>();
        }

        public override string ShowExecutorListCommandHint => Client.Properties.Resources.AuditorListHint;

        /// <summary>
        /// A hint from the attribute configuration wins; the resource text is used only when the
        /// configuration gives none.
        /// </summary>
        public override string NewOrgUnitItemInputHint => _attributeConfiguration.InputHint ?? Client.Properties.Resources.EnterAuditorNameHint;

        public override string ExecutorsDialogCaption => Client.Properties.Resources.TaskAuditorsDialogCaption;

        /// <summary>
        /// Only AuditorExecutorItem entries are returned; items of any other type in the collection
        /// are left out.
        /// </summary>
        public System.Collections.Generic.IEnumerable<AuditorExecutorItem> OrgUnitItems => _orgUnitItemsCollection.OrgUnitItems.OfType<AuditorExecutorItem>();

        public ObservableCollection<string> DisplayNamesOfAuditors { get; set; }

        protected override OrgUnitItem CreateOrgUnitItem(int orgUnitId, bool fillFromPreviousItem)
        {
            return new AuditorExecutorItem(_objectCardViewModelContext, this, orgUnitId);
        }

        protected override IOrgUnitSelectorViewModel CreateExecutorSelectorViewModel()
        {
            // Each current auditor is reduced to position-only info before being passed to the
            // selector.
            var taskAuditors = OrgUnitItems.Select(x => new AuditorExecutorItemInfo(x.PositionId));
            return new NextTaskAuditorsSelectorViewModel(_context, taskAuditors, _attributeConfiguration);
        }
    }
}
