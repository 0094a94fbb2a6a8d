/*
 * Creates the stages and tasks of a regular workflow through an ITaskModifier, using the state of
 * a workflow editor. The model constructor binds getters to a WorkflowViewModelBase, so CanExecute
 * and Execute read the current title, description, read-only flag, stages, attachments, auditors
 * and tags each time they run. CanExecute checks the getter-supplied stages, while Execute
 * iterates the stages passed to it. Execute adds one stage per stage view model and one task per
 * executor, and every task gets the same attachments, auditors and tags. Subclasses change only
 * the task kind, through GetTaskKind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands.TaskOperations
{
    [Obsolete]
    class NewRegularTaskOperation : ITaskOperation
    {
        private readonly IContextWrapper _context;

        private readonly Func<bool> _getIsReadOnly;
        private readonly Func<string> _getTitle;
        private readonly Func<string> _getDescription;
        private readonly Func<IAttachmentsManager> _getAttachmentsManager;
        private readonly Func<ICollection<StageViewModel>> _stages;
        private readonly Func<IEnumerable<AuditorExecutorItem>> _getAuditors;
        private readonly Func<ITagsManager> _getTagsManager;

        public NewRegularTaskOperation(IContextWrapper context,
            IContextThreadDispatcher dispatcher,
            Func<bool> getIsReadOnly,
            Func<string> getTitle,
            Func<string> getDescription,
            Func<IAttachmentsManager> getAttachmentsManager,
            Func<ICollection<StageViewModel>> stages,
            Func<IEnumerable<AuditorExecutorItem>> getAuditors,
            Func<ITagsManager> getTagsManager)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (dispatcher == null) throw new ArgumentNullException(nameof(dispatcher));
            if (getAttachmentsManager == null) throw new ArgumentNullException(nameof(getAttachmentsManager));
            if (stages == null) throw new ArgumentNullException(nameof(stages));
            if (getAuditors == null) throw new ArgumentNullException(nameof(getAuditors));
            if (getTagsManager == null) throw new ArgumentNullException(nameof(getTagsManager));

            _context = context;
            _getIsReadOnly = getIsReadOnly;
            _getTitle = getTitle;
            _getDescription = getDescription;
            _getAttachmentsManager = getAttachmentsManager;
            _stages = stages;
            _getAuditors = getAuditors;
            _getTagsManager = getTagsManager;
        }

        public Task<bool> Execute(IEnumerable<StageViewModel> stages, ITaskModifier modifier, Guid workflowId)
        {
            var repository = _context.GetRepository();
            // Attachments, tag values and auditor position ids are read once before the loop, so
            // every created task receives the same lists.
            var attach = _getAttachmentsManager
                .Invoke()
                .Attachments.Select(a => a.StorageItem)
                .ToList();

            var tags = _getTagsManager.Invoke().SortedTags.Select(t => t.Value).ToList();
            var auditors = _getAuditors.Invoke().Select(a => a.ExecutorPositionId).ToArray();

            foreach (var stageViewModel in stages)
            {
                // Only the stage whose Index is 1 starts InProgress, and all others are Assigned;
                // with indexes 1, 2 and 3, the first stage's tasks get InProgress and the rest get
                // Assigned.
                var state = State.Assigned;
                if (stageViewModel.Index == 1)
                    state = State.InProgress;

                var stageObj = modifier.NewStage(stageViewModel.Id, workflowId, stageViewModel.Index);
                foreach (var executorItem in stageViewModel.ExecutorItems)
                {
                    // A missing deadline becomes DateTime.MaxValue; a given deadline is converted
                    // to UTC first.
                    var deadline = executorItem.Deadline?.ToUniversalTime() ?? DateTime.MaxValue;
                    // The chain applies SetState(state) after NewTask's own InProgress argument,
                    // so the stage-based state from above is what is set last on each task.
                    modifier.NewTask(stageObj.Id, workflowId, executorItem.ExecutorPositionId, default(DateTime), true, DataClasses.State.InProgress)
                        .SetDeadline(deadline, executorItem.IsRelativeDeadline)
                        .SetValidationPhase(true)
                        .SetState(state)
                        .SetAuditors(auditors)
                        .SetInitiatorAttachments(attach.Select(a => a.Id))
                        .SetTags(tags)
                        .SetKind(GetTaskKind());
                }
            }

            // All work above is synchronous, so an already completed task carrying true is
            // returned.
            return Task.FromResult(true);
        }

        /// <summary>
        /// The lambdas read the model at call time, not at construction, so later edits in the
        /// editor are seen by CanExecute and Execute.
        /// </summary>
        public NewRegularTaskOperation(WorkflowViewModelBase model, IContextWrapper context,
            IContextThreadDispatcher dispatcher)
            : this(context, dispatcher, () => model.IsReadonly, () => model.TaskTitle,
                  () => model.TaskDescription, () => model.AttachmentsManager, () => model.Stages,
                  () => model.AuditorsViewModel.ExecutorItems, () => model.TagsManager)
        {
        }

        public bool CanExecute()
        {
            // Requires an editable model, a non-empty title or description, and at least one
            // executor in every stage; with zero stages, All returns true, so that part passes.
            return !_getIsReadOnly.Invoke() &&
                   (!string.IsNullOrEmpty(_getDescription.Invoke()) ||
                    !string.IsNullOrEmpty(_getTitle.Invoke())) &&
                   _stages.Invoke()
                       .All(stage => stage.ExecutorItems.Count() != 0);
        }

        /// <summary>
        /// Override point for derived operations; each task that Execute creates gets the kind
        /// returned here.
        /// </summary>
        protected virtual TaskKind GetTaskKind()
        {
            return TaskKind.Regular;
        }
    }
}
