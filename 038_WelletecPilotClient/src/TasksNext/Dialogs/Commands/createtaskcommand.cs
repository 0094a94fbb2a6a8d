/*
 * Creates a single task, with or without a parent object, using the same steps as the workflow
 * commands: get a modifier, stage the change in Modify, Apply it, then call OnFinish.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    class CreateTaskCommand : CreateTaskCommandBase
    {
        private readonly IObject _parent;

        public CreateTaskCommand(IContextWrapper context, ICreateTaskModelInteraction model, IObject parent)
            : base(context, model)
        {
            _parent = parent;
        }

        public override void Execute()
        {
            var modifier = _context.GetRepository().NewNextTaskModifier();
            INObject result = Modify(modifier);
            modifier.Apply();

            _model.OnFinish(true, result);
        }

        public override INObject Modify(INextTaskModifier modifier, bool isTemplate = false)
        {
            INPerson person = _context.GetRepository().CurrentPerson();
            // Without a parent, Guid.Empty is passed as the parent id.
            var builder = CreateTask(_parent?.Id ?? System.Guid.Empty, person, modifier, isTemplate);
            // The model's autocomplete-parent setting is applied only when a parent exists. Tasks
            // without a parent leave the builder as it is.
            if (_parent != null)
            {
                builder.SetAutocompleteParent(_model.AutoCompleteParentTask);
            }

            return builder.Change.New;
        }
    }
}
