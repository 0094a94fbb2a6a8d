/*
 * Specializes the organisation-unit selector for choosing the executors of a next task. It
 * supplies the caption and hint texts. It creates an ExecutorItemInfo for each newly picked
 * position and wraps each item in a NextTaskExecutorViewModel bound to this selector.
 */
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors
{
    public class NextTaskExecutorsSelectorViewModel : OrgUnitSelectorViewModel
    {
        public NextTaskExecutorsSelectorViewModel(IContextWrapper context,
            IEnumerable<ExecutorItemInfo> existingExecutorItems, 
            OrgUnitAttributeConfiguration attributeConfiguration, 
            int rootId = 0) 
            : base(context, existingExecutorItems, attributeConfiguration, rootId)
        {

        }

        public override string TitleCore => Properties.Resources.TaskExecutorsDialogCaption;

        protected override string SelectorDialogHintCore => Properties.Resources.SetTaskExecutorsHelpText;

        protected override OrgUnitItemInfo CreateNewItemInfo(int positionId)
        {
            // New items carry only the position id; the other two arguments are passed as null and
            // false.
            return new ExecutorItemInfo(positionId, null, false);
        }

        protected override OrgUnitItemViewModel CreateOrgUnitItemViewMode(OrgUnitItemInfo orgUnitItemInfo)
        {
            // The cast expects every item to be an ExecutorItemInfo, which holds for items made by
            // CreateNewItemInfo above.
            return new NextTaskExecutorViewModel(((ExecutorItemInfo)orgUnitItemInfo).PositionId, _repository, this);
        }

        /// <summary>
        /// Displays as the dialog caption.
        /// </summary>
        public override string ToString() => TitleCore;
    }
}
