/*
 * Creates a top-level workflow. It works like the sub-workflow command, but CreateWorkflow gets
 * Guid.Empty as the parent id instead of a parent object's id. Execute gets a modifier from the
 * repository, lets Modify stage the workflow, applies the modifier and passes the new object to
 * the model's OnFinish.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.Client.ObjectCard;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    class CreateWorkflowCommand : CreateWorkflowCommandBase
    {
        readonly INType _type;

        public CreateWorkflowCommand(INType type, IContextWrapper context, ICreateWorkflowModelInteraction model)
            : base(model, context)
        {
            _type = type;
        }

        public override void Execute()
        {
            var modifier = _context.GetRepository().NewNextTaskModifier();
            INObject result = Modify(modifier);
            modifier.Apply();

            _model.OnFinish(true, result);
        }

        /// <summary>
        /// Modify is public and takes an isTemplate flag, so it can stage into any modifier.
        /// Execute uses the default, false.
        /// </summary>
        public override INObject Modify(INextTaskModifier modifier, bool isTemplate = false)
        {
            var projRepos = _context.GetRepository();
            return CreateWorkflow(modifier, System.Guid.Empty, _type, _model.CurrentWorkflowId, projRepos.CurrentPerson(),
               isTemplate);
        }
    }
}
