/*
 * Review-task variant of GiveNewTaskCommand: both constructors forward everything to the base
 * command, and the only change is the task kind it reports.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.Commands
{
    class GiveNewReviewTaskCommand : GiveNewTaskCommand
    {
        /// <summary>
        /// Passes the view callbacks and closeView unchanged to the base constructor and adds no
        /// state.
        /// </summary>
        public GiveNewReviewTaskCommand(IContextWrapper context, IContextThreadDispatcher dispatcher, Func<bool> getIsReadOnly, 
            Func<string> getTitle, Func<string> getDescription, Func<IAttachmentsManager> getAttachmentsManager, 
            Func<ICollection<StageViewModel>> stages, Func<IEnumerable<AuditorExecutorItem>> getAuditors, Func<ITagsManager> getTagsManager, 
            Action closeView)
            : base(context, dispatcher, getIsReadOnly, getTitle, getDescription, getAttachmentsManager, stages, getAuditors, getTagsManager, closeView)
        { }

        /// <summary>
        /// Builds the command from an existing workflow view model and does nothing beyond the base
        /// setup.
        /// </summary>
        public GiveNewReviewTaskCommand(WorkflowViewModelBase model, IContextWrapper context, IContextThreadDispatcher dispatcher)
            : base(model, context, dispatcher)
        {
        }

        /// <summary>
        /// Overriding this method is what makes these review tasks; it always returns
        /// TaskKind.Review.
        /// </summary>
        protected override TaskKind GetTaskKind()
        {
            return TaskKind.Review;
        }
    }
}
