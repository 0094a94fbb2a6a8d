/*
 * Two list entries for workflow executor lists. EmptyWorkflowExecutorItem adds nothing to
 * OrgUnitItemBase beyond passing its repository, manager and dispatcher through.
 * NewWorkflowExecutorItem is the entry for adding executors; it replaces the inherited drop target
 * with a WorkflowExecutorItemDropTarget bound to the workflow executors manager.
 */
using System;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard.CardControlViewModels;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    public class EmptyWorkflowExecutorItem : OrgUnitItemBase
    {
        public EmptyWorkflowExecutorItem(IProjectionsRepository repository, IExecutorsManager executorsManager, IContextThreadDispatcher dispatcher) 
            : base(repository, executorsManager, dispatcher)
        {
        }
    }

    public class NewWorkflowExecutorItem : NewOrgUnitItem
    {
        public NewWorkflowExecutorItem(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IWorkflowExecutorsManager executorsManager, Func<bool> isVisibleFunc) : base(repository, dispatcher, executorsManager, isVisibleFunc)
        {
            // The lambda captures the constructor's executorsManager argument, so drops always go
            // to the manager the item was created with.
            DropTarget = new WorkflowExecutorItemDropTarget(() => executorsManager);
        }

        /// <summary>
        /// A get-only override, assigned once in the constructor.
        /// </summary>
        public override IDropTarget DropTarget { get; }

    }
}
