/*
 * Produces a new-task operation that differs from the regular one only by reporting the review
 * task kind.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands.TaskOperations
{
    /// <summary>
    /// Marked obsolete, so the compiler warns wherever this type is used.
    /// </summary>
    [Obsolete]
    class NewReviewTaskOperation : NewRegularTaskOperation
    {
        /// <summary>
        /// Passes every argument to the base unchanged; because inputs are getter delegates, the
        /// title, stages, auditors and other values come from whatever the delegates return when
        /// invoked, not from construction time.
        /// </summary>
        public NewReviewTaskOperation(IContextWrapper context,
            IContextThreadDispatcher dispatcher,
            Func<bool> getIsReadOnly, Func<string> getTitle, Func<string> getDescription,
            Func<IAttachmentsManager> getAttachmentsManager, Func<ICollection<StageViewModel>> stages, Func<IEnumerable<AuditorExecutorItem>> getAuditors,
            Func<ITagsManager> getTagsManager)
            : base(context, dispatcher, getIsReadOnly, getTitle, getDescription, getAttachmentsManager, stages, getAuditors, getTagsManager)
        {
        }

        /// <summary>
        /// Hands the whole workflow view model to the base instead of separate getters, adding
        /// nothing of its own.
        /// </summary>
        public NewReviewTaskOperation(WorkflowViewModelBase model, IContextWrapper context, IContextThreadDispatcher dispatcher)
            : base(model, context, dispatcher)
        {
        }

        protected override TaskKind GetTaskKind()
        {
            // The sole override, replacing the regular kind with Review.
            return TaskKind.Review;
        }
    }
}
