/*
 * Shared base for workflow-creation commands; it turns the dialog model into a staged workflow
 * change. CreateWorkflow opens a workflow builder on the given modifier and copies the main form's
 * non-inherited attributes. It then adds one stage per model stage and one task per executor item
 * in that stage, each with attributes, attachments and a deadline, and finally sets the workflow
 * initiator. Nothing is applied here; callers apply the modifier themselves.
 */
using System.Linq;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    abstract class CreateWorkflowCommandBase : NextTaskCommand
    {
        protected readonly ICreateWorkflowModelInteraction _model;
        protected readonly IContextWrapper _context;
        private readonly IProjectionsRepository _repository;

        protected CreateWorkflowCommandBase(ICreateWorkflowModelInteraction model, IContextWrapper context)
        {
            _model = model;
            _context = context;
            _repository = context.GetRepository();
        }

        public override bool CanExecute()
        {
            return _model.CanCreate();
        }

        protected INObject CreateWorkflow(INextTaskModifier modifier, System.Guid parentId, INType type, System.Guid workflowId,
            INPerson currentPerson, bool isTemplate)
        {
            var repository = _context.GetRepository();
            var builder = modifier.CreateWorkflow(workflowId, type, parentId);
            var mainFormTypedValues = _model.GetAttrValues(!isTemplate);
            foreach (var pair in mainFormTypedValues)
            {
                // Attributes inherited by the workflow type are not set on the builder. Each task
                // type gets the same check below.
                if (!ObjectDialogViewModel.IsInheritedAttribute(type, pair.Key))
                {
                    builder.SetAttribute(pair.Key, pair.Value);
                }
            }
            foreach (IWorkflowStageViewModel stage in _model.Stages)
            {

                // Stage initiators come from the repository's current person, not from the
                // currentPerson argument. That argument only sets the workflow initiator at the
                // end.
                var stageBuilder = builder.AddStage(stage.StageType).SetInitiator(repository.CurrentPerson().MainPosition());
                // Only IWorkflowExecutorItem entries become tasks; other org-unit items in the
                // stage are ignored.
                foreach (var taks in stage.OrgUnitItems.OfType<IWorkflowExecutorItem>())
                {
                    var taskBuilder = stageBuilder.AddTask(taks.CurrentTaskId, taks.TaskType, taks.PositionId);
                    // A snapshot of every card value keyed by attribute name, used for numerator
                    // handling. ToDictionary throws if two controls share an attribute name.
                    var taskDialogValues = taks.TaskCard.ViewModelCollection.ToDictionary(x => x.Attribute.Name, y => new DValue { Value = y.Value });
                    foreach (var attribute in taks.TaskCard.ViewModelCollection)
                    {
                        if (!ObjectDialogViewModel.IsInheritedAttribute(taks.TaskType, attribute.Attribute.Name))
                        {
                            // Templates keep the raw card value. Otherwise HandleNumeratorValue
                            // gets the whole snapshot plus the negated IsDataChanged flag for this
                            // attribute.
                            var dvalue = isTemplate ? new DValue() { Value = attribute.Value } : ObjectDialogViewModel.HandleNumeratorValue(repository, taks.TaskType, taskDialogValues, attribute.Attribute.Name, new DValue() { Value = attribute.Value }, !attribute.IsDataChanged);
                            var attrValue = dvalue;
                            taskBuilder.SetAttribute(attribute.Attribute.Name, attrValue);
                        }
                    }
                    taskBuilder.SetAttachments(taks.TaskCard.AttachmentsManager.Attachments.Select(x => x.StorageItem.Id).ToList());
                    // The deadline date is read from the deadlineDate control. A missing control
                    // or a value that isn't a DateTime gives null, and DeadlineDays and the
                    // relative and calendar flags are passed alongside.
                    taskBuilder.SetDeadline(
                        (taks.TaskCard.ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == "deadlineDate")
                                                         ?.Value as System.DateTime?), taks.DeadlineDays,
                        taks.IsRelativeDeadline, isTemplate, taks.HasCalendarSource);
                }
            }
            builder.SetInitiator(currentPerson.MainPosition());

            return builder.Change.New;
        }
    }
}
