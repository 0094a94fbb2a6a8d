/*
 * Applies the edits made in a workflow editor to the repository through an ITaskModifier. It first
 * writes the workflow's title, description and attachments, then handles its stages and their
 * tasks. Every input is read through a delegate, so Execute and CanExecute see the editor's values
 * at call time rather than at construction. Execute compares the edited stages with the workflow's
 * stored children. It deletes the stages that are gone, creates the new ones, and for stored
 * stages either updates their tasks in place (read-only stages) or replaces them with a fresh
 * stage. TaskChangeValidator decides whether the workflow edit and the stage-order edits are
 * issued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.Tasks.Commands
{
    [Obsolete]
    class UpdateTaskOperation : ITaskOperation
    {
        private readonly IProjectionsRepository _repository;       
        private readonly Func<bool> _getIsReadOnly;
        private readonly Func<bool> _getIsDataChanged;
        private readonly Func<string> _getTitle;
        private readonly Func<string> _getDescription;
        private readonly Func<IAttachmentsManager> _getAttachmentsManager;
        private readonly Func<ICollection<StageViewModel>> _stages;
        private readonly Func<IEnumerable<AuditorExecutorItem>> _getAuditors;
        private readonly Func<IEnumerable<Controls.TagsManager.TagItem>> _getTags;
        private readonly TaskChangeValidator _validator;

        public UpdateTaskOperation(
            IProjectionsRepository repository,
            IObject workFlow,
            Func<bool> getIsReadOnly, 
            Func<bool> getIsDataChanged,
            Func<string> getTitle,
            Func<string> getDescription,
            Func<IAttachmentsManager> getAttachmentsManager,
            Func<ICollection<StageViewModel>> stages,
            Func<IEnumerable<AuditorExecutorItem>> getAuditors,
            Func<IEnumerable<Controls.TagsManager.TagItem>> getTags)
        {
            // Each argument is rejected when null, so a missing dependency fails here rather than
            // on the first call to Execute or CanExecute.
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
            _getIsReadOnly = getIsReadOnly;
            _getIsDataChanged = getIsDataChanged;
            _getTitle = getTitle;
            _getDescription = getDescription;
            _getAttachmentsManager = getAttachmentsManager;
            _stages = stages;
            _getAuditors = getAuditors;
            _getTags = getTags;

            // The validator uses the same repository, so its checks see the same stored workflow
            // and stages that Execute compares against.
            _validator = new TaskChangeValidator(_repository);
        }

        /// <summary>
        /// Binds every getter to a live property of the model, so each call reads the editor's
        /// current values; AuditorsViewModel and TagsManager are dereferenced on every read.
        /// </summary>
        public UpdateTaskOperation(WorkflowViewModelBase model, IProjectionsRepository repository, IObject workflow) 
            : this(repository, 
                workflow,
                () => model.IsReadonly,
                () => model.IsDataChanged,
                () => model.TaskTitle,
                () => model.TaskDescription,
                () => model.AttachmentsManager,
                () => model.Stages,
                () => model.AuditorsViewModel.ExecutorItems,
                () =>  model.TagsManager.SortedTags)
        {
        }

        public Task<bool> Execute(IEnumerable<StageViewModel> stages, ITaskModifier modifier, Guid workflowId)
        {
            // Materialised once because the stages are enumerated and their ids compared several
            // times below.
            var stagesList = stages.ToList();
            var attachmentsIds =
                _getAttachmentsManager()
                    .Attachments
                    .Select(a => a.StorageItem.Id)
                    .ToArray();

            // Ids of the stages currently stored as children of the workflow object.
            var existStages = _repository.GetObject(workflowId).Children.Select(x => x.ObjectId).ToList();

            // Example: stored {A, B} and edited {B, C} give deleted = {A} and notExist = {C}; B is
            // then handled by the loop below according to its read-only flag.
            var deleted = existStages.Where(s => !stagesList.Select(x => x.Id).Contains(s)).ToArray();
            var notExist = stagesList.Where(s => !existStages.Contains(s.Id)).ToArray();

            // Title, description and attachments are written only when the validator accepts them;
            // the stage changes below are issued either way.
            if (_validator.IsWorkflowUpdateValid(workflowId, _getTitle(), _getDescription(), attachmentsIds))
            {
                modifier.EditWorkFlow(workflowId)
                    .SetTitle(_getTitle())
                    .SetDescription(_getDescription())
                    .SetInitiatorAttachments(attachmentsIds);
            }

            // Stages created here are skipped by the loop below, because their ids are absent from
            // existStages.
            foreach (var stageId in deleted) modifier.DeleteStage(workflowId, stageId);
            foreach (var stage in notExist) CreateNewStage(stage.Id, workflowId, modifier, stage.ExecutorItems, stage.Index);

            foreach (var stage in stagesList)
            {
                // Read-only stored stages keep their id and have their order and tasks updated in
                // place.
                if (existStages.Contains(stage.Id) && stage.IsReadonly)
                {
                    UpdateStageTasks(modifier, stage, attachmentsIds);
                }
                else if (existStages.Contains(stage.Id) && !stage.IsReadonly)
                {
                    // Editable stored stages are replaced: the old stage is deleted and a new one
                    // is built from the current executor list. The fresh id is written back to the
                    // view model, so the view model then refers to the recreated stage.
                    modifier.DeleteStage(workflowId, stage.Id);
                    stage.Id = Guid.NewGuid();
                    CreateNewStage(stage.Id, workflowId, modifier, stage.ExecutorItems, stage.Index);
                }
            }

            // Every modifier call above is synchronous, so the result is returned already
            // completed and is always true.
            return Task.FromResult(true);
        }

        public bool CanExecute()
        {
            // Not executable while read-only or when nothing has changed.
            if (_getIsReadOnly() || !_getIsDataChanged())
                return false;

            // A title or a description is enough; the update is blocked only when both are empty.
            if (string.IsNullOrEmpty(_getDescription()) && string.IsNullOrEmpty(_getTitle()))
                return false;

            // Every stage needs at least one executor; an empty stage collection passes, since All
            // is true for no elements.
            return _stages().All(stage => stage.ExecutorItems.Count() != 0);
        }

        private void UpdateStageTasks(ITaskModifier modifier, StageViewModel stage, Guid[] attachmentsIds)
        {
            // The order change is issued only when the validator accepts the new index; the task
            // updates go ahead regardless.
            if(_validator.IsStageUpdateValid(stage.Id, stage.Index))
                modifier.EditStage(stage.Id)
                    .SetStageOrder(stage.Index);
            
            // Attachments that are both outdated and marked for actualization are removed from
            // each task before the current attachment ids are set.
            var revokeAttachments = _getAttachmentsManager().Attachments
                .Where(a => a.IsOutdated && a.IsActualizeNeeded)
                .ToList();

            var attachments = _getAttachmentsManager().Attachments.Select(a => a.StorageItem).ToList();

            var stageObject = _repository.GetObject(stage.Id);
            var tasks = _repository.GetObjects(stageObject.Children.Select(x => x.ObjectId)).ToList();
            var auditors = _getAuditors().Select(a => a.ExecutorPositionId).ToArray();

            foreach (var t in tasks)
            {
                var task = t.ToTask();
                foreach (var executor in stage.ExecutorItems)
                {
                    // A task is matched to an executor item by executor position. Tasks whose
                    // position has no item in the stage are left untouched, and each matching item
                    // issues its own update.
                    if (executor.ExecutorPositionId == task.GetExecutorPosition())
                    {
                        modifier.UpdateTask(task.Id, executor.ExecutorPositionId)
                            .SetTitle(_getTitle())
                            .SetDescription(_getDescription())
                            .SetDeadline(executor.Deadline, executor.IsRelativeDeadline)
                            .RemoveInitiatorAttachments(revokeAttachments.Select(a => a.StorageItem.Id).ToArray())
                            .SetInitiatorAttachments(attachmentsIds)
                            .SetAuditors(auditors)
                            .SetTags(_getTags().Select(tag => tag.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Creates a stage at the given index and one task under it for each executor item.
        /// </summary>
        private void CreateNewStage(Guid newStageId, Guid workflowId, ITaskModifier modifier, IEnumerable<Dialogs.WorkflowEditView.Stages.ExecutorItems.ExecutorItem> executorItems, long index)
        {
            var createdStage = modifier.NewStage(newStageId, workflowId, index);

            // Each task is created with a default deadline and state Notified. The chained calls
            // then replace the deadline with the item's own, set the validation phase, and move
            // the state to Readed.
            foreach (var item in executorItems)
                modifier.NewTask(createdStage.Id, workflowId, item.ExecutorPositionId, default(DateTime), true, State.Notified)
                    .SetDeadline(item.Deadline, item.IsRelativeDeadline)
                    .SetValidationPhase(true)
                    .SetState(State.Readed);
            
        }

    }
}
