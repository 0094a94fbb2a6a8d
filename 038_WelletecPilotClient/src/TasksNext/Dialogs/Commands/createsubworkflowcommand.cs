/*
 * Creates a workflow nested under an existing object. Execute asks the repository for a fresh
 * next-task modifier, stages the workflow through Modify, applies the modifier and reports the new
 * object through the model's OnFinish. Modify passes the parent's id to the shared CreateWorkflow,
 * so _parent must not be null.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    class CreateSubWorkflowCommand : CreateWorkflowCommandBase
    {
        private readonly IObject _parent;
        private readonly INType _type;

        public CreateSubWorkflowCommand(IObject parent, INType type, IContextWrapper context, ICreateWorkflowModelInteraction model)
            : base(model, context)
        {
            _parent = parent;
            _type = type;
        }

        public override void Execute()
        {
            var modifier = _context.GetRepository().NewNextTaskModifier();
            INObject result = Modify(modifier);
            // Apply runs only after Modify returns, so a Modify that throws leaves the modifier
            // unapplied and OnFinish uncalled.
            modifier.Apply();
            _model.OnFinish(true, result);
        }

        public override INObject Modify(INextTaskModifier modifier, bool isTemplate = false)
        {
            var currentPerson = _context.GetRepository();
            return CreateWorkflow(modifier, _parent.Id, _type, _model.CurrentWorkflowId,
                currentPerson.CurrentPerson(), isTemplate);
        }
    }
}
