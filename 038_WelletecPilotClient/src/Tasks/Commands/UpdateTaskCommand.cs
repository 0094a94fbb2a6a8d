/*
 * Applies the editor's changes to an existing workflow object. The workflow's title, description
 * and attachments are edited only when the validator accepts them. Stages missing from the editor
 * are deleted and stages new to it are created. Stages present in both are handled by their flag:
 * read-only stages keep their tasks, which are updated in place, while editable ones are deleted
 * and recreated under a new id. The TaskModifier is applied several times along the way: after an
 * accepted workflow edit, twice per created stage, and once at the end. Inputs are read through
 * delegates on each call, and CanExecute also requires the editor to report changed data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.Commands
{
    internal class UpdateTaskCommand : SimpleCommand
    {
        private readonly IProjectionsRepository _repository;
        private readonly IObject _workFlow;
        private readonly Func<bool> _getIsReadOnly;
        private readonly Func<bool> _getIsDataChanged;
        private readonly Func<string> _getTitle;
        private readonly Func<string> _getDescription;
        private readonly Func<IAttachmentsManager> _getAttachmentsManager;
        private readonly Func<ICollection<StageViewModel>> _stages;
        private readonly Func<IEnumerable<AuditorExecutorItem>> _getAuditors;
        private readonly Action _closeView;
        private readonly Func<IEnumerable<TagItem>> _getTags;

        /// <summary>
        /// Built on the same repository and consulted before the workflow edit and before each
        /// stage order edit; a rejected edit is skipped.
        /// </summary>
        private readonly TaskChangeValidator _validator;

        public UpdateTaskCommand(
            IProjectionsRepository repository,
            IObject workFlow,
            Func<bool> getIsReadOnly,
            Func<bool> getIsDataChanged,
            Func<string> getTitle,
            Func<string> getDescription,
            Func<IAttachmentsManager> getAttachmentsManager,
            Func<ICollection<StageViewModel>> stages,
            Func<IEnumerable<AuditorExecutorItem>> getAuditors,
            Action closeView,
            Func<IEnumerable<TagItem>> getTags)
        {
            if (repository == null)
                throw new ArgumentNullException(nameof(repository));
            if (workFlow == null)
                throw new ArgumentNullException(nameof(workFlow));
            if (getIsReadOnly == null)
                throw new ArgumentNullException(nameof(getIsReadOnly));
            if (getIsDataChanged == null)
                throw new ArgumentNullException(nameof(getIsDataChanged));
            if (getTitle == null)
                throw new ArgumentNullException(nameof(getTitle));
            if (getDescription == null)
                throw new ArgumentNullException(nameof(getDescription));
            if (getAttachmentsManager == null)
                throw new ArgumentNullException(nameof(getAttachmentsManager));
            if (stages == null)
                throw new ArgumentNullException(nameof(stages));
            if (getAuditors == null)
                throw new ArgumentNullException(nameof(getAuditors));
            if (getTags == null)
                throw new ArgumentNullException(nameof(getTags));

            _repository = repository;
            _workFlow = workFlow;
            _getIsReadOnly = getIsReadOnly;
            _getIsDataChanged = getIsDataChanged;
            _getTitle = getTitle;
            _getDescription = getDescription;
            _getAttachmentsManager = getAttachmentsManager;
            _stages = stages;
            _getAuditors = getAuditors;
            _closeView = closeView;
            _getTags = getTags;
            _validator = new TaskChangeValidator(_repository);
        }

        /// <summary>
        /// Binds each delegate to a model property; tags come from the model's
        /// TagsManager.SortedTags, and closing passes true to CloseView.
        /// </summary>
        public UpdateTaskCommand(WorkflowViewModelBase model, IProjectionsRepository repository, IObject source)
            : this(repository,
                source,
                () => model.IsReadonly,
                () => model.IsDataChanged,
                () => model.TaskTitle,
                () => model.TaskDescription,
                () => model.AttachmentsManager,
                () => model.Stages,
                () => model.AuditorsViewModel.ExecutorItems,
                () => model.CloseView(true),
                () => model.TagsManager.SortedTags)
        { }

        public override void Execute()
        {
            TaskModifier modifier = _repository.NewTaskModifier();
            // Materialized so the same ids go to validation, the workflow edit and every task
            // update.
            var attachmentsIds = _getAttachmentsManager().Attachments.Select(a => a.StorageItem.Id).ToArray();

            // Ids of the workflow object's children before any change in this run.
            var existStages = _workFlow.Children.Select(x => x.ObjectId).ToList();
            // Diffed against the editor by id: if the object has stages A and B and the editor
            // shows B and C, A is deleted and C is created. The _stages delegate is called again
            // for each existing id.
            var stagesIdsToDelete = existStages.Where(s => !_stages().Select(x => x.Id).Contains(s)).ToArray();
            var stagesToCreate = _stages().Where(s => !existStages.Contains(s.Id)).ToArray();

            // A rejected workflow edit only skips the title, description and attachment changes;
            // the stage and task changes below still run.
            if (_validator.IsWorkflowUpdateValid(_workFlow.Id, _getTitle(), _getDescription(), attachmentsIds))
            {
                modifier.EditWorkFlow(_workFlow.Source.Id)
                .SetTitle(_getTitle())
                .SetDescription(_getDescription())
                .SetInitiatorAttachments(attachmentsIds);
                // Applied at once, separately from the final Apply below.
                modifier.Apply();
            }

            foreach (Guid stageId in stagesIdsToDelete)
            {
                modifier.DeleteStage(_workFlow.Id, stageId);
            }

            foreach (StageViewModel stageViewModel in stagesToCreate)
            {
                CreateNewStage(stageViewModel.Id, modifier, stageViewModel.ExecutorItems, stageViewModel.Index);
            }

            // Read again so the loop below works from the children as _workFlow reports them after
            // the creations and deletions above.
            existStages = _workFlow.Children.Select(x => x.ObjectId).ToList();

            foreach (StageViewModel stageViewModel in _stages())
            {
                // Stages whose id is not among the children are skipped by both branches.
                if (existStages.Contains(stageViewModel.Id) && stageViewModel.IsReadonly)
                {
                    UpdateStageTasks(modifier, stageViewModel, attachmentsIds);
                }
                else if (existStages.Contains(stageViewModel.Id) && !stageViewModel.IsReadonly)
                {
                    // An editable stage is replaced. It is deleted, given a new Guid that is
                    // written back to the view model, and recreated with new tasks in Assigned.
                    modifier.DeleteStage(_workFlow.Id, stageViewModel.Id);
                    // The new id is written back so the view model refers to the stage that is
                    // created next.
                    stageViewModel.Id = Guid.NewGuid();
                    CreateNewStage(stageViewModel.Id, modifier, stageViewModel.ExecutorItems, stageViewModel.Index);
                }
            }

            // Commits whatever is still pending on the modifier, including the stage order edits
            // and task updates queued by UpdateStageTasks; the view is closed afterwards.
            modifier.Apply();
            _closeView();
        }

        /// <summary>
        /// Like GiveNewTaskCommand.CanExecute, but also false while the editor reports no changed
        /// data.
        /// </summary>
        public override bool CanExecute()
        {
            if (!_getIsReadOnly() && _getIsDataChanged())
            {
                if (!string.IsNullOrEmpty(_getDescription()) || !string.IsNullOrEmpty(_getTitle()))
                    return _stages().All(stage => stage.ExecutorItems.Count() != 0);
            }

            return false;
        }

        private void UpdateStageTasks(TaskModifier modifier, StageViewModel stage, Guid[] attachmentsIds)
        {
            // The stage order is changed only if the validator accepts this id and index.
            if (_validator.IsStageUpdateValid(stage.Id, stage.Index))
            {
                modifier.EditStage(stage.Id)
                    .SetStageOrder(stage.Index);
            }

            // Attachments that are both outdated and marked for actualization are removed from
            // each updated task before the current attachment ids are set.
            var removeAttachments = _getAttachmentsManager().Attachments
                .Where(a => a.IsOutdated && a.IsActualizeNeeded).ToList();
            var attachments = _getAttachmentsManager().Attachments.Select(a => a.StorageItem).ToList();

            // The stage's tasks are its children, loaded from the repository by id.
            IObject root = _repository.GetObject(stage.Id);
            IEnumerable<IObject> tasks = _repository.GetObjects(root.Children.Select(x => x.ObjectId));

            int[] auditors = _getAuditors().Select(a => a.ExecutorPositionId).ToArray();

            foreach (IObject stageObj in tasks)
            {
                ITask task = stageObj.ToTask();
                foreach (ExecutorItem executor in stage.ExecutorItems)
                {
                    // A task is updated only when some executor has its position; tasks whose
                    // position no executor in the stage holds are left unchanged.
                    if (executor.ExecutorPositionId == task.GetExecutorPosition())
                    {
                        // The deadline is passed exactly as the executor holds it.
                        modifier.UpdateTask(task.Id, executor.ExecutorPositionId)
                        .SetTitle(_getTitle())
                        .SetDescription(_getDescription())
                        .SetDeadline(executor.Deadline, executor.IsRelativeDeadline)
                        .RemoveInitiatorAttachments(removeAttachments.Select(a => a.StorageItem.Id).ToArray())
                        .SetInitiatorAttachments(attachmentsIds)
                        .SetAuditors(auditors)
                        .SetTags(_getTags().Select(t => t.Value));

                        GiveNewTaskCommand.ImproveAccessRights(_repository, attachments, executor.ExecutorPositionId);
                    }
                }

                // Auditor grants run once per task; ImproveAccessRights skips attachments an
                // auditor can already view.
                foreach (int auditorPositionId in auditors)
                    GiveNewTaskCommand.ImproveAccessRights(_repository, attachments, auditorPositionId);
            }
        }

        /// <summary>
        /// The stage is applied first and then its tasks in a second Apply, so the stage exists
        /// before its tasks are added. All new tasks start in Assigned whatever their index.
        /// </summary>
        private void CreateNewStage(Guid newStageId, TaskModifier modifier, IEnumerable<ExecutorItem> executorItems, long index)
        {
            // The new stage is parented to the workflow's source object and given the view model's
            // index.
            INObject stage = modifier.NewStage(newStageId, _workFlow.Source.Id, index);
            modifier.Apply();

            foreach (ExecutorItem executor in executorItems)
            {
                // Only the deadline, the validation phase and the Assigned state are set on these
                // tasks.
                modifier.NewTask(stage.Id, _workFlow.Source.Id, executor.ExecutorPositionId, validationPhase: true)
                    .SetDeadline(executor.Deadline, executor.IsRelativeDeadline)
                    .SetValidationPhase(true)
                    .SetState(State.Assigned);
            }

            // The second Apply commits the tasks queued for the stage created above.
            modifier.Apply();
        }
    }
}
