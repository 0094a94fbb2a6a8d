/*
 * Saves the workflow dialog's content as a template. The model's serialized change is stored in
 * one attribute of the template object, and then the model is told the dialog finished. Modify
 * builds a workflow of the given type into a modifier so it can be serialized.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.ProjectionsRepository;
using System;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    class SaveWorkflowTemplateCommand : CreateWorkflowCommandBase
    {
        private readonly INType _type;
        private readonly IObjectNodeViewModel _templateItem;

        public SaveWorkflowTemplateCommand(INType type, IContextWrapper context, ICreateWorkflowModelInteraction model, IObjectNodeViewModel templateItem)
            : base(model, context)
        {
            _type = type;
            _templateItem = templateItem;
        }

        public override void Execute()
        {
            // This uses a plain object modifier, not a task modifier: the template object is only
            // given a new attribute value, and no workflow is created.
            var modifier = _context.GetRepository().NewModifier();
            var serialized = _model.GetSerializedChange(true);
            modifier.EditObject(_templateItem.Id)
                        .SetAttribute("Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054", serialized);
            modifier.Apply();
            _model.OnFinish(true);
        }

        public override bool CanExecute()
        {
            // The user must have all three of View, EditAttributes and Delete on the template
            // item; missing any one disables the command.
            return _templateItem.AccessLevel.HasFlag(AccessLevel.View
                                        | AccessLevel.EditAttributes
                                        | AccessLevel.Delete);
        }

        public override INObject Modify(INextTaskModifier modifier, bool isTemplate = false)
        {
            var repository = _context.GetRepository();
            // The workflow is built with empty ids instead of a real parent and object, and with
            // the current person as creator.
            return CreateWorkflow(modifier, Guid.Empty, _type, Guid.Empty, repository.CurrentPerson(), isTemplate);
        }
    }
}
