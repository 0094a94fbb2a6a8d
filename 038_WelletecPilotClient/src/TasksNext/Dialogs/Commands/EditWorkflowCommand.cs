/*
 * Turns the state of the workflow dialog model into changes on an existing workflow. EditWorkflow
 * records those changes into a task modifier: the workflow's own attributes, newly created stages,
 * new or edited executor tasks, and revocation of tasks removed in the dialog. Along the way it
 * collects the people to add to the workflow's chat. Execute runs EditWorkflow on a fresh
 * modifier, updates the chat, applies everything and then notifies the model. Modify only records
 * the changes into a modifier supplied by the caller and does not apply them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow;
using Welletec.Pilot.Client.TasksNext.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    class EditWorkflowCommand : NextTaskCommand
    {
        protected readonly ICreateWorkflowModelInteraction _model;
        protected readonly IContextWrapper _context;
        private readonly Guid _workflowId;
        private readonly IContextThreadDispatcher _dispatcher;

        /// <summary>
        /// The workflow id says which existing workflow is edited. The dispatcher is only passed on
        /// to the chat members updater.
        /// </summary>
        public EditWorkflowCommand(Guid workflowId, IContextWrapper context, ICreateWorkflowModelInteraction model, IContextThreadDispatcher dispatcher)
        {
            _model = model;
            _context = context;
            _workflowId = workflowId;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// The chat membership is applied before the workflow changes. The model's OnFinish is
        /// reported as successful even when nothing was changed.
        /// </summary>
        public async override void Execute()
        {
            var repository = _context.GetRepository();
            var modifier = repository.NewNextTaskModifier();

            var result = EditWorkflow(modifier, repository);
            // If the model produced no change, neither the chat nor the repository is touched.
            if (modifier.Changes.Any())
            {
                var updater = new ChatMembersUpdater(_context.GetRepository(), _dispatcher);
                // If no chat modifier comes back, the null-conditional calls skip every membership
                // update, but the workflow changes below are still applied.
                var chat = await updater.GetMembersModifierAsync(_workflowId);
                foreach (var addedMemberId in result.AddedChatMembers)
                {
                    chat?.AddMember(addedMemberId);
                }
                foreach (var removedMemberId in result.RemovedChatMembers)
                {
                    chat?.DeleteMember(removedMemberId);
                }
                chat?.Apply();

                modifier.Apply();
            }
            _model.OnFinish(true, result.Workflow);
        }


        public override bool CanExecute()
        {
            return _model.CanCreate();
        }

        /// <summary>
        /// The changes go into the caller's modifier without being applied, and only the workflow's
        /// new state is returned. The collected chat members are dropped here.
        /// </summary>
        public override INObject Modify(INextTaskModifier modifier, bool isTemplate = false)
        {
            var repository = _context.GetRepository();
            return EditWorkflow(modifier, repository).Workflow;
        }

        /// <summary>
        /// Order matters: the workflow builder is opened first, and stages must exist or be created
        /// before tasks are attached to their ids.
        /// </summary>
        private WorkflowEditResult EditWorkflow(INextTaskModifier modifier, IProjectionsRepository repository)
        {
            var result = new WorkflowEditResult();
            var task = modifier.EditWorkflow(_workflowId);

            // Only attributes that differ from the stored workflow, or are missing from it, are
            // written. If the workflow object cannot be found, no attribute is saved.
            NextTaskCommandOperations.SaveAttributes(repository.GetObject(_workflowId), _model.GetAttrValues(true), task, _context);

            foreach (var stage in _model.Stages)
            {
                // A new stage is created at the model's index, with the model's stage type and the
                // current person's main position as initiator. An existing stage keeps its id.
                // Either way, the tasks below are parented to stageId.
                var stageId = stage.IsNew
                     ? modifier.CreateStage(stage.ObjectIndex, _workflowId, stage.StageType)
                         .SetInitiator(repository.CurrentPerson().MainPosition())
                         .Id
                     : stage.Id;

                // Only WorkflowExecutorItem entries become tasks; any other kind of org unit item
                // in a stage is ignored.
                foreach (var newItem in stage.OrgUnitItems.OfType<WorkflowExecutorItem>())
                {
                    var changedAttrs = new Dictionary<string, DValue>();
                    // This snapshot of every card value, keyed by attribute name, is passed whole
                    // to the numerator handling. ToDictionary throws if two view models share an
                    // attribute name.
                    var currentCardAttrs = newItem.TaskCard.ViewModelCollection.ToDictionary(x => x.Attribute.Name, y => new DValue() { Value = y.Value });
                    foreach (var viewModel in newItem.TaskCard.ViewModelCollection)
                    {
                        // Inherited attributes are left out, so they never reach the task builder.
                        if (ObjectDialogViewModel.IsInheritedAttribute(newItem.TaskType, viewModel.Attribute.Name))
                            continue;
                        // The last argument is true when the user did not touch the field. The
                        // handled value, not the raw card value, is the one that gets saved.
                        var dValue = ObjectDialogViewModel.HandleNumeratorValue(repository, newItem.TaskType, currentCardAttrs,
                            viewModel.Attribute.Name, currentCardAttrs[viewModel.Attribute.Name], !viewModel.IsDataChanged);

                        changedAttrs[viewModel.Attribute.Name] = dValue;
                    }
                    var deadlineVm = newItem.TaskCard.ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == "deadlineDate");
                    var attachments = newItem.TaskCard.AttachmentsManager.Attachments.Select(x => x.StorageItem.Id).ToList();
                    if (newItem.IsNew)
                    {
                        INextTaskChangeBuilder taskBuilder;

                        taskBuilder = NextTaskCommandOperations.CreateTask(stageId, newItem.TaskType, newItem.CurrentTaskId, repository.CurrentPerson(), modifier, changedAttrs, attachments, false, newItem.DeadlineDays, newItem.HasCalendarSource);

                        // A card without a "deadlineDate" entry gives a null deadline. This second
                        // SetDeadline call passes the item's relative-deadline flag, which
                        // CreateTask always passes as false.
                        DateTime? deadline = newItem.TaskCard.Values.TryGetValue("deadlineDate", out var date) ? date.DValue.DateValue : null;
                        taskBuilder.SetDeadline(deadline, newItem.DeadlineDays, newItem.IsRelativeDeadline, false, newItem.HasCalendarSource);
                        taskBuilder.SetExecutor(newItem.PositionId)
                            .SetAutocompleteParent(true);

                        // Each org unit of the new task joins the chat unless it is the current
                        // person's main position. For example, if the org units are that position
                        // and one other, only the other's person is added.
                        var allOrgUnits = taskBuilder.GetNewObject().GetAllOrgUnits(repository);
                        foreach (var orgUnit in allOrgUnits)
                        {
                            if (repository.CurrentPerson().MainPosition() != orgUnit.Id)
                                result.AddedChatMembers.Add(orgUnit.Person);
                        }
                    }
                    else if (newItem.ObjectId.HasValue)
                    {
                        var changeBuilder = NextTaskCommandOperations.EditTask(newItem.ObjectId.Value, _context, modifier, changedAttrs, attachments);
                        DateTime? deadline = newItem.TaskCard.Values.TryGetValue("deadlineDate", out var date) ? date.DValue.DateValue : null;
                        changeBuilder.SetDeadline(deadline, newItem.DeadlineDays, newItem.IsRelativeDeadline, false, newItem.HasCalendarSource);
                    }
                }
            }

            foreach (var removedItem in _model.RemovedTasks)
            {
                // Removed items that were never saved have no object id, so there is nothing to
                // revoke.
                if (removedItem?.ObjectId == null)
                    continue;

                NextTaskCommandOperations.RevokeTask(removedItem.ObjectId.Value, _context, modifier);
            }

            // The state the workflow will have after the recorded changes are applied.
            result.Workflow = task.Change.New;
            return result;
        }

        /// <summary>
        /// Carries the edited workflow and the person ids collected for chat membership back from
        /// EditWorkflow to its callers.
        /// </summary>
        private class WorkflowEditResult
        {
            public INObject Workflow { get; set; }

            public List<int> AddedChatMembers { get; }

            public List<int> RemovedChatMembers { get; }

            public WorkflowEditResult()
            {
                AddedChatMembers = new List<int>();
                RemovedChatMembers = new List<int>();
            }
        }
    }
}
