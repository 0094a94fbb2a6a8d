/*
 * Prefills a workflow editor from an existing task by copying its title, description and deadline,
 * then reloading its initiator attachments. The attachment list's change handler is attached in
 * the loader's completion callback rather than before loading starts.
 */
using System;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.DateTimeView;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [Obsolete]
    abstract class CopyWorkflowViewModelBase : WorkflowViewModelBase
    {
        #region Constructors

        protected CopyWorkflowViewModelBase(IViewModelContext viewModelContext, Guid sourceId) : base(viewModelContext, sourceId)
        {
        }

        #endregion

        #region Methods

        protected void SetTaskDetails(ITask sourceTask)
        {
            TaskTitle = sourceTask.Title;
            TaskDescription = sourceTask.Description;
            // Expects the base class to have created at least one stage, since only the first
            // stage receives the copied deadline.
            Stages[0].StageDeadline = GetCorrectDeadline(sourceTask.DeadlineDate);
            _attachmentsManager.LoadAttachments(sourceTask.InitiatorAttachments, AttachmentLoadedAction);
        }

        void AttachmentLoadedAction()
        {
            // Subscribing here means the items added by the initial load do not reach
            // CollectionChanged.
            _attachmentsManager.Attachments.CollectionChanged += CollectionChanged;
        }

        protected DateTime GetCorrectDeadline(DateTime deadline)
        {
            // A deadline equal to or before now falls through to the default.
            if (deadline > DateTime.Now)
                return deadline;

            // A task that was due last Monday, copied on Wednesday, gets Thursday plus the default
            // deadline time.
            return DateTime.Today.AddDays(1) + DateTimeViewModel.DefaultDeadlineTime;
        }

        #endregion
    }
}
