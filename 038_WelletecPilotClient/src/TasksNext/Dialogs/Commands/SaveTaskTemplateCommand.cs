/*
 * Saves the task dialog's content as a template. The model's serialized change is written into a
 * single attribute of the template object, and the dialog is then closed through the model. Modify
 * builds the task into a modifier so that the model can serialize it.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.ProjectionsRepository;
using System;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    class SaveTaskTemplateCommand : CreateTaskCommandBase
    {
        private readonly IObjectNodeViewModel _templateItem;

        public SaveTaskTemplateCommand(IContextWrapper context, ICreateTaskModelInteraction model, IObjectNodeViewModel templateItem)
            : base(context, model)
        {
            _templateItem = templateItem;
        }

        public override bool CanExecute()
        {
            // HasFlag with the combined value needs all three rights. For example, View and
            // EditAttributes without Delete returns false.
            return _templateItem.AccessLevel.HasFlag(AccessLevel.View
                                            | AccessLevel.EditAttributes
                                            | AccessLevel.Delete);
        }

        public override void Execute()
        {
            // Шаблон хранится в атрибутах объекта "Шаблон (тип)"
            var modifier = _context.GetRepository().NewModifier();
            var serialized = _model.GetSerializedChange(true);
            // The serialized change replaces this attribute's value on the template object. The
            // change is applied immediately, and OnFinish gets no resulting object.
            modifier.EditObject(_templateItem.Id)
                        .SetAttribute("Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054", serialized);
            modifier.Apply(); 
            _model.OnFinish(true, null);
        }

        public override INObject Modify(INextTaskModifier modifier, bool isTemplate = false)
        {
            var person = _context.GetRepository().CurrentPerson();
            // The task is built with an empty parent id, and only its new state is returned.
            return CreateTask(Guid.Empty, person, modifier, isTemplate).Change.New;
        }
    }
}
