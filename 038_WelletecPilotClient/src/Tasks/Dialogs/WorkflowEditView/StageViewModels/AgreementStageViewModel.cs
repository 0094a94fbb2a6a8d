/*
 * A stage view model whose executors carry a role as well as a deadline. It swaps the base stage's
 * executor items and selector dialog for role-aware ones, and it copies the role chosen in the
 * dialog onto each item. Its own read-only flag, set at construction, gates both opening the
 * executor dialog and adding executors. Adding is also blocked while any attachment is outdated.
 * Loading, rebuilding the list and tracking changes follow the base class, which calls the
 * overrides here.
 */
#pragma warning disable 612, 618
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Welletec.Pilot.Client.Dialogs.PositionsSelector;
    using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutorRole;
    using Welletec.Pilot.Client.Dialogs.PositionsSelector.TaskExecutors;
    using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
    using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.SDK.TaskTemplates;
    using LocalizationResources = Welletec.Pilot.Client.LocalizationResources;

    [Obsolete]
    internal class AgreementStageViewModel : StageViewModel
    {
        private readonly bool _isReadonly;
        private readonly IAttachmentsManager _attachmentsManager;

        /// <summary>
        /// Passes true to the base so the executor autocomplete may offer the current person.
        /// isReadonly is kept apart from the stage manager's read-only state.
        /// </summary>
        public AgreementStageViewModel(IDialogService dialogService, IContextWrapper context, long index, IStageManager stageManager, Guid id, bool isReadonly, IAttachmentsManager attachmentsManager)
            : base(dialogService, context, index, stageManager, id, true)
        {
            _isReadonly = isReadonly;
            _attachmentsManager = attachmentsManager;
        }

        public override string ShowExecutorListCommandHint
        {
            get
            {
                return LocalizationResources.StageExecutorsHint;
            }
        }

        public override void LoadExecutors(IEnumerable<Guid> executorTaskIds)
        {
            var loader = new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher);
            loader.Load(executorTaskIds, LoadExecutors, null);
        }

        /// <summary>
        /// Mirrors the base loader but builds role items. Each loaded executor is read-only, goes
        /// just before the trailing add-executor item, joins the loaded baseline used for change
        /// detection, and is followed by a full Invalidate.
        /// </summary>
        public override void LoadExecutors(IEnumerable<IObject> executors)
        {
            foreach (var executor in executors)
            {
                var item = new ExecutorRoleItem(_repository, this, executor) { IsReadonly = true };
                var viewModel = item.DateTimeViewModel;
                viewModel.DeadlineChanged += OnExecutorDeadlineChanged;
                var index = _executorItems.Count - 1;
                _executorItems.Insert(index, item);
                _loadedExecutorItems.Add(item);
                Invalidate();
            }
        }

        /// <summary>
        /// Hides the base ExecutorItems and yields only role items; the role selector dialog is
        /// seeded from this list.
        /// </summary>
        public IEnumerable<ExecutorRoleItem> ExecutorItems
        {
            get
            {
                return _executorItems.OfType<ExecutorRoleItem>();
            }
        }

        protected override ExecutorItem CreateExecutorItem(int positionId)
        {
            return new ExecutorRoleItem(_repository, this, positionId);
        }

        protected override bool CanShowExecutors()
        {
            return !_isReadonly;
        }

        /// <summary>
        /// Both casts assume the item came from CreateExecutorItem here and the dialog is the role
        /// selector; any other pair throws InvalidCastException.
        /// </summary>
        protected override void FillExecutorItemFromViewModel(ExecutorItem item, TaskExecutorViewModel taskExecutorViewModel)
        {
            base.FillExecutorItemFromViewModel(item, taskExecutorViewModel);
            var roleItem = (ExecutorRoleItem)item;
            var executorViewModel = (TaskExecutorRoleViewModel)taskExecutorViewModel;
            roleItem.Role = executorViewModel.SelectedRole;
        }

        protected override TaskExecutorsSelectorViewModel CreateExecutorSelectorViewModel()
        {
            var roleItems = ExecutorItems.Select(x => new ExecutorRoleItemInfo(x.ExecutorPositionId, x.Deadline, x.IsRelativeDeadline, x.Role));
            // The last argument tells the selector whether this stage comes after the first one,
            // that is, whether Index is greater than 1.
            return new TaskExecutorRolesSelectorViewModel(_context, roleItems, Index > 1);
        }

        protected override bool CanAddExecutors()
        {
            // A null attachments manager skips the attachment check, so the read-only flag alone
            // decides.
            return (_attachmentsManager == null || !_attachmentsManager.Attachments.Any(a => a.IsOutdated)) && !_isReadonly;
        }
    }
}
#pragma warning restore 612, 618
