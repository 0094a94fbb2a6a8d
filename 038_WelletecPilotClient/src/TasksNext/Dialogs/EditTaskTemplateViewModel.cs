/*
 * Reuses the task-creation dialog to edit an existing task template. There is no parent, the
 * captions change, and the core command is swapped for one that saves to the given template node.
 * The title is built from that node's title. The base constructor has already created a card; it
 * is created again here with a null parent, so only the `initiator` default can be applied.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext.Dialogs.Commands;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.Dialogs
{
    class EditTaskTemplateViewModel : CreateNextTaskDialogViewModel
    {
        private readonly IObjectNodeViewModel _templateNode;

        public EditTaskTemplateViewModel(IObjectNodeViewModel templateNode, INType type, IViewModelContext viewModelContext, INextTasksList tasksList)
            :base(type, null, viewModelContext, tasksList)
        {
            _templateNode = templateNode;

            _hyperLinkText = Resources.SaveAs;
            _submitCommandCaption = Resources.Save;
            // Assigned after the base constructor; the base submit command's can-execute check
            // reads this field each time, so it follows this command.
            _submitCommandCore = new SaveTaskTemplateCommand(viewModelContext.Context, this, templateNode);

            var attrValues = CreateNextTaskDialogViewModel.GetInitAttributes(null, type, viewModelContext.Context.GetRepository().CurrentPerson().MainPosition());
            _taskCardViewModel.CreateCard(type, CurrentTaskId, null, null, attrValues);
        }

        /// <summary>
        /// Runs the save command directly, without the base class's `ValidateIsSubmitAllowed`
        /// check.
        /// </summary>
        protected override void Submit()
        {
            _submitCommandCore.Execute();
        }

        public override string Title => $"{Resources.TemplateEditingCaption} - {_templateNode.Title}";
    }
}
