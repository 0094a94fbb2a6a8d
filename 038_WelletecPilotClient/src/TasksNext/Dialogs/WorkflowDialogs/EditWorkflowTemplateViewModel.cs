/*
 * Configures the workflow dialog for editing an existing template: it sets the save captions and a
 * title built from the template node, and installs a save command bound to that node.
 */
using System;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.Dialogs.Commands;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs
{
    internal class EditWorkflowTemplateViewModel : WorkflowDialogViewModel
    {
        /// <summary>
        /// templateNode must not be null, since its Title is read for the caption; a template
        /// titled "Review" gives the edit caption, " - ", then "Review". Type is read back from the
        /// base after the base constructor has stored it.
        /// </summary>
        public EditWorkflowTemplateViewModel(IObjectNodeViewModel templateNode, INType type, IViewModelContext viewModelContext, INextTasksList tasksList)
            : base(type, null, viewModelContext, tasksList)
        {
            _saveAsHyperlinkText = Properties.Resources.SaveAs;
            _submitCommandCaption = Properties.Resources.Save;
            _title = Properties.Resources.TemplateEditingCaption +" - "+ templateNode.Title;

            _submitCommandCore = new SaveWorkflowTemplateCommand(Type, viewModelContext.Context, this, templateNode);
        }

        public override string Title
        {
            get { return _title; }
        }
    }
}
