/*
 * Builds a new workflow from the editor's current values and commits it in one TaskModifier batch,
 * then closes the view. The workflow is a root object in the loaded workflow folder, with one
 * stage per stage view model and one task per executor in each stage. Every input is read through
 * a delegate when Execute or CanExecute runs, so both see the editor's latest state rather than
 * values captured at construction. The workflow folder id is loaded through
 * TaskWorkflowFolderLoader at construction and loaded again when the connection state changes.
 * Attachments are made visible to each executor and auditor by separate access-right
 * modifications.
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
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.Tasks.Commands
{
    internal class GiveNewTaskCommand : SimpleCommand
    {
        /// <summary>
        /// Null until a load callback runs: the first callback sets the folder's id and the second
        /// sets Guid.Empty.
        /// </summary>
        private Guid? _wfFolderId;
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IConnectionListener _connectionListener;
        private readonly Func<bool> _getIsReadOnly;
        private readonly Func<string> _getTitle;
        private readonly Func<string> _getDescription;
        private readonly Func<IAttachmentsManager> _getAttachmentsManager;
        private readonly Func<ICollection<StageViewModel>> _stages;
        private readonly Func<IEnumerable<AuditorExecutorItem>> _getAuditors;
        private readonly Func<ITagsManager> _getTagsManager;
        private readonly Action _closeView;

        public GiveNewTaskCommand(
            IContextWrapper context,
            IContextThreadDispatcher dispatcher,
            Func<bool> getIsReadOnly,
            Func<string> getTitle,
            Func<string> getDescription,
            Func<IAttachmentsManager> getAttachmentsManager,
            Func<ICollection<StageViewModel>> stages,
            Func<IEnumerable<AuditorExecutorItem>> getAuditors,
            Func<ITagsManager> getTagsManager,
            Action closeView)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (dispatcher == null)
                throw new ArgumentNullException(nameof(dispatcher));
            if (getAttachmentsManager == null)
                throw new ArgumentNullException(nameof(getAttachmentsManager));
            if (stages == null)
                throw new ArgumentNullException(nameof(stages));
            if (getAuditors == null)
                throw new ArgumentNullException(nameof(getAuditors));
            if (getTagsManager == null)
                throw new ArgumentNullException(nameof(getTagsManager));

            _context = context;
            _dispatcher = dispatcher;
            // The same listener is subscribed here and handed to every folder loader created
            // later.
            _connectionListener = _context.GetConnectionListener(dispatcher);
            _connectionListener.ConnectionStateChanged += ConnectionStateChanged;
            _getIsReadOnly = getIsReadOnly;
            _getTitle = getTitle;
            _getDescription = getDescription;
            _getAttachmentsManager = getAttachmentsManager;
            _stages = stages;
            _getAuditors = getAuditors;
            _getTagsManager = getTagsManager;
            _closeView = closeView;
            // Runs last because the loader needs _context, _connectionListener and _dispatcher,
            // which are assigned above.
            LoadWorkflowCurrentFolder();
        }

        /// <summary>
        /// Binds each delegate to a model property, so changes made in the model after construction
        /// are seen on every call; closing passes true to CloseView.
        /// </summary>
        public GiveNewTaskCommand(WorkflowViewModelBase model, IContextWrapper context, IContextThreadDispatcher dispatcher)
            : this(context,
                dispatcher,
                () => model.IsReadonly,
                () => model.TaskTitle,
                () => model.TaskDescription,
                () => model.AttachmentsManager,
                () => model.Stages,
                () => model.AuditorsViewModel.ExecutorItems,
                () => model.TagsManager,
                () => model.CloseView(true))
        {
        }

        public override void Execute()
        {
            IProjectionsRepository repository = _context.GetRepository();
            TaskModifier modifier = repository.NewTaskModifier();

            // Left as a lazy query, so Attachments is read again whenever the sequence is
            // enumerated.
            IEnumerable<Guid> attachmentsIds = _getAttachmentsManager().Attachments.Select(a => a.StorageItem.Id);
            // The attachment objects are materialized once and reused for every access-right call
            // in the loops below.
            List<IObject> attachments = _getAttachmentsManager().Attachments.Select(a => a.StorageItem).ToList();

            // Tags are taken in SortedTags order, and the same list is set on every task of every
            // stage.
            List<string> tags = _getTagsManager.Invoke().SortedTags.Select(t => t.Value).ToList();

            // If no folder has been reported yet, _wfFolderId is null and Guid.Empty is passed.
            INObject rootWorkFlow = modifier.NewWorkflow(_wfFolderId ?? Guid.Empty, _getTitle.Invoke(), _getDescription.Invoke(), attachmentsIds);
            foreach (StageViewModel stage in _stages.Invoke())
            {
                // Only tasks of stage index 1 start as InProgress. Tasks of later stages stay in
                // Assigned.
                State workFlowState = State.Assigned;
                if (stage.Index == 1)
                    workFlowState = State.InProgress;

                INObject workFlowStage = modifier.NewStage(stage.Id, rootWorkFlow.Id, stage.Index);
                // Auditors are read again for each stage, but every task in the stage gets the
                // full array.
                int[] auditors = _getAuditors.Invoke().Select(a => a.ExecutorPositionId).ToArray();

                foreach (ExecutorItem executor in stage.ExecutorItems)
                {
                    // A set deadline is converted from local time to UTC; a missing one becomes
                    // DateTime.MaxValue.
                    DateTime deadlineForExecutor = executor.Deadline?.ToUniversalTime() ?? DateTime.MaxValue;

                    modifier.NewTask(workFlowStage.Id, rootWorkFlow.Id, executor.ExecutorPositionId, validationPhase: true)
                        .SetDeadline(deadlineForExecutor, executor.IsRelativeDeadline)
                        .SetValidationPhase(true)
                        .SetState(workFlowState)
                        .SetAuditors(auditors)
                        .SetTags(tags)
                        .SetKind(GetTaskKind());

                    // ImproveAccessRights applies its own modifier at once, so these grants are
                    // committed before the tasks, which wait for the Apply below.
                    ImproveAccessRights(repository, attachments, executor.ExecutorPositionId);
                }

                foreach (int auditorPositionId in auditors)
                    ImproveAccessRights(repository, attachments, auditorPositionId);
            }

            // One Apply commits the workflow, its stages and all their tasks together, and only
            // then is the view closed.
            modifier.Apply();
            _closeView();
        }

        /// <summary>
        /// Grants the View right to the position on each attachment where it lacks it. Each grant
        /// uses its own modifier and is applied at once, separate from any TaskModifier batch.
        /// </summary>
        public static void ImproveAccessRights(IProjectionsRepository repository, IEnumerable<IObject> attachments, int position)
        {
            IObjectSecurity security = repository.GetObjectSecurity();
            // Copied into a dictionary once per call and reused for the access check on every
            // attachment.
            Dictionary<int, INOrganisationUnit> organisationUnits = repository.GetOrganisationUnits().ToDictionary(x => x.Key, x => x.Value);
            foreach (IObject obj in attachments)
            {
                AccessLevel level = security.GetAccessByPosition(obj.Source, position, organisationUnits);
                // Positions that already have View, for example through a broader right, are left
                // unchanged, so repeated calls do nothing extra.
                if (!level.HasFlag(AccessLevel.View))
                {
                    IModifier modifier = repository.NewModifier();
                    modifier.EditObject(obj.Source).ImproveAccessRights(position, AccessLevel.View);
                    modifier.Apply();
                }
            }
        }

        /// <summary>
        /// True only when not read-only, the title or the description is non-empty, and every stage
        /// has at least one executor; an empty stage collection passes the last check because All
        /// returns true.
        /// </summary>
        public override bool CanExecute()
        {
            if (!_getIsReadOnly())
            {
                if (!string.IsNullOrEmpty(_getDescription()) || !string.IsNullOrEmpty(_getTitle()))
                    return _stages().All(stage => stage.ExecutorItems.Count() != 0);
            }

            return false;
        }

        /// <summary>
        /// Subclasses can override this to give tasks another kind; this class creates Regular
        /// tasks.
        /// </summary>
        protected virtual TaskKind GetTaskKind()
        {
            return TaskKind.Regular;
        }

        private void ConnectionStateChanged(object sender, global::Welletec.Pilot.Common.Connection.ConnectionStateEventArgs e)
        {
            // Any state other than the enum's default value triggers a reload.
            if (e.State != default(ConnectionState))
                LoadWorkflowCurrentFolder();
        }

        private void LoadWorkflowCurrentFolder()
        {
            // Reset before each load so that an id from an earlier load is not used while this one
            // is pending.
            _wfFolderId = null;
            var loader = new TaskWorkflowFolderLoader(_context.GetRepository(), _connectionListener, _dispatcher);

            loader.Load(
                (obj) =>
                {
                    _wfFolderId = obj.Id;
                },
                () =>
                {
                    _wfFolderId = Guid.Empty;
                });
        }
    }
}
