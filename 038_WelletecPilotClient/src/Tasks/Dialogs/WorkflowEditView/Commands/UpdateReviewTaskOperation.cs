/*
 * Declares a sealed, obsolete subclass of the task-update operation that adds no behavior of its
 * own: both constructors forward every argument unchanged to the base operation.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    /// <summary>
    /// Marked obsolete, so code that still constructs this type gets a warning at build time, and
    /// sealed, so nothing can extend it.
    /// </summary>
    [Obsolete]
    internal sealed class UpdateReviewTaskOperation : UpdateTaskOperation
    {
        /// <summary>
        /// Delegate-based form: each Func is passed to the base untouched and none is invoked here,
        /// so when title, stages, auditors or tags get read is up to the base.
        /// </summary>
        public UpdateReviewTaskOperation(IProjectionsRepository repository, IObject workFlow, Func<bool> getIsReadOnly,
            Func<bool> getIsDataChanged, Func<string> getTitle, Func<string> getDescription,
            Func<IAttachmentsManager> getAttachmentsManager,
            Func<ICollection<StageViewModel>> stages, Func<IEnumerable<AuditorExecutorItem>> getAuditors,
            Func<IEnumerable<TagItem>> getTags) : base(repository, workFlow, getIsReadOnly, getIsDataChanged, getTitle, getDescription, getAttachmentsManager, stages, getAuditors, getTags)
        {
        }

        /// <summary>
        /// View-model form: hands the model, repository and workflow to the matching base
        /// constructor with nothing added.
        /// </summary>
        public UpdateReviewTaskOperation(WorkflowViewModelBase model, IProjectionsRepository repository, IObject workflow) : base(model, repository, workflow)
        {
        }
    }
}
