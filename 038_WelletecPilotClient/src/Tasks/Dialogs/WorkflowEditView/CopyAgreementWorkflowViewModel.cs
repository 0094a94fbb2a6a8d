/*
 * Builds the dialog model for a new agreement (approval) task that copies its details and tags
 * from an existing object. The constructor swaps the attachments manager the base class created
 * for an agreement-specific one, keyed to the source object's id, and gates it with
 * CanAddObjectsFunc. It then adds one approval stage, which goes through the
 * CreateNewStageViewModel override and shares that manager. Choosing a role in SelectedRole also
 * sets or clears the sign-me-as flag, and both setters refresh the command state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools;
using Welletec.Pilot.Client.Tasks.TaskAttachments;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [Obsolete]
    internal sealed class CopyAgreementWorkflowViewModel : CopyWorkflowViewModelBase, IMixedWorkflowViewModel
    {
        public CopyAgreementWorkflowViewModel(IViewModelContext viewModelContext, IObject source, IMultiSelectManager multiSelectManager)
            : base(viewModelContext, source.Id)
        {
            if (multiSelectManager == null)
                throw new ArgumentNullException("multiSelectManager");

            if (source == null)
                throw new ArgumentNullException("source");

            // The submit command receives this view model and the multi-select manager, which is
            // used nowhere else in this class.
            _submitCommand = new NewMixedTaskCommand(this, _dialogService, _context, multiSelectManager);

            // Removes this view model's handlers from the manager the base created before
            // replacing it, so the discarded manager's events stop reaching them.
            if (_attachmentsManager != null)
            {
                _attachmentsManager.Attachments.CollectionChanged -= CollectionChanged;
                _attachmentsManager.ActualizeNeededChanged -= OnActualizeNeededChanged;
            }

            // Objects offered for attachment are checked by CanAddObjectsFunc, and the manager is
            // bound to the source object's id.
            _attachmentsManager = new AgreementAttachmentsManager(viewModelContext, CanAddObjectsFunc, source.Id);
            _attachmentsManager.ActualizeNeededChanged += OnActualizeNeededChanged;

            IsAdditionalRequests = false;

            // The approval stage is added before task details are set; its order is _stages.Count
            // + 1, so with no earlier stages it gets order 1.
            AddStage(TaskKind.Approval);
            var task = source.ToTask();

            SetTaskDetails(task);
            LoadTags(task);
            // Invalidate runs last, after details and tags from the converted task are in place.
            Invalidate();
        }

        public override string SubmitCommandCaption
        {
            get { return LocalizationResources.GiveAgreementTaskButtonCaption; }
        }

        public override string Title
        {
            get { return string.Format(LocalizationResources.NewAgreementTaskDialogCaption, base.Title); }
        }

        public IEnumerable<Role> Roles { get; set; }

        private string _selectedRole;
        public string SelectedRole
        {
            get { return _selectedRole; }
            // A non-null role ticks sign-me-as and null clears it: setting "X" makes
            // IsCheckedSignMeAs true. Command state is refreshed both here and inside the
            // IsCheckedSignMeAs setter.
            set
            {
                _selectedRole = value;
                IsCheckedSignMeAs = _selectedRole != null;
                NotifyOfPropertyChange(nameof(SelectedRole));
                InvalidateCommandsState();
            }
        }

        /// <summary>
        /// Getter-only, so the false assigned in the constructor is its only value.
        /// </summary>
        public bool IsAdditionalRequests { get; }

        public IEnumerable<AuditorExecutorItem> Auditors
        {
            get { return AuditorsViewModel.ExecutorItems; }
        }

        private bool _isCheckedSignMeAs;

        public bool IsCheckedSignMeAs
        {
            get { return _isCheckedSignMeAs; }
            set
            {
                _isCheckedSignMeAs = value;
                NotifyOfPropertyChange(nameof(IsCheckedSignMeAs));
                InvalidateCommandsState();
            }
        }

        /// <summary>
        /// Approval stages become agreement stages that share this dialog's attachments manager;
        /// every other kind, including null, is built by the base class.
        /// </summary>
        protected override StageViewModel CreateNewStageViewModel(TaskKind? taskKind)
        {
            if (taskKind == TaskKind.Approval)
                return new AgreementStageViewModel(_dialogService, _context, _stages.Count + 1, this, Guid.NewGuid(), false, _attachmentsManager);

            return base.CreateNewStageViewModel(taskKind);
        }

        protected override StageViewModel CreateStageViewModel(long order, IStageManager stageManager, Guid stageId)
        {
            return base.CreateStageViewModel(order, stageManager, stageId);
        }

        /// <summary>
        /// Performs the attachability check synchronously and wraps the resulting bool/string pair
        /// in a completed task, passing the combined Edit and Agreement access level.
        /// </summary>
        private Task<Tuple<bool, string>> CanAddObjectsFunc(IEnumerable<IObject> selectedObjects)
        {
            return Task.FromResult(AttachDocumentHelper.CanAttachDocuments(selectedObjects, _repository, AccessLevel.Edit | AccessLevel.Agreement));
        }
    }
}
