/*
 * Creates a task as a child of a given parent object. Execute gets a fresh next-task modifier from
 * the repository and has Modify record the new task on it. It then applies the modifier and
 * reports success with the new task to the model. Modify can also be called alone to add the
 * subtask to a modifier the caller owns and applies later.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    /// <summary>
    /// Command is for create new subtask
    /// </summary>
    internal class CreateSubTaskCommand : CreateTaskCommandBase
    {
        private readonly IObject _parent;

        /// <param name="parent">Parent for subtask</param>
        /// <param name="context">IContextWrapper</param>
        /// <param name="model">ICreateTaskModelInteraction</param>
        public CreateSubTaskCommand(IObject parent, IContextWrapper context, ICreateTaskModelInteraction model)
            : base(context, model)
        {
            _parent = parent;
        }

        public override void Execute()
        {
            var mod = _context.GetRepository().NewNextTaskModifier();
            var res = Modify(mod);

            // Apply comes after Modify, so the change is committed before OnFinish receives the
            // new object.
            mod.Apply();
            _model.OnFinish(true, res);
        }

        public override INObject Modify(INextTaskModifier modifier, bool isTemplate = false)
        {
            var person = _context.GetRepository().CurrentPerson();
            // The creating person is read from the repository on every call rather than stored.
            var changeBuilder = CreateTask(_parent.Id, person, modifier, isTemplate);
            changeBuilder.SetAutocompleteParent(_model.AutoCompleteParentTask);

            return changeBuilder.Change.New;
        }
    }
}
