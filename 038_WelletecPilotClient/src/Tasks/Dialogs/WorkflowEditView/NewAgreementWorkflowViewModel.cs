/*
 * Builds the dialog model for a brand-new agreement task with no source object, so Guid.Empty
 * stands in for the source id. The constructor replaces the base attachments manager with an
 * agreement-specific one and subscribes to its collection and actualize events. It then adds one
 * approval stage through the CreateNewStageViewModel override. Fill loads a saved workflow and
 * copies its autosign and additional-request settings. CanAddObjectsFunc runs asynchronously: it
 * refuses objects already linked to an agreement task, then applies the Edit plus Agreement access
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using Welletec.Pilot.SDK.TaskTemplates;
using Welletec.Pilot.Client.Tasks.TaskTemplates;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    [Obsolete]
    internal sealed class NewAgreementWorkflowViewModel : WorkflowViewModelBase, IMixedWorkflowViewModel
    {
        public NewAgreementWorkflowViewModel(IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager)
            : base(viewModelContext, Guid.Empty)
        {
            _submitCommand = new NewMixedTaskCommand(this, _dialogService, _context, multiSelectManager);

            // Detaches this view model's handlers from the base-created manager so that only the
            // replacement below feeds them.
            if (_attachmentsManager != null)
            {
                _attachmentsManager.Attachments.CollectionChanged -= CollectionChanged;
                _attachmentsManager.ActualizeNeededChanged -= OnActualizeNeededChanged;
            }

            _attachmentsManager = new AgreementAttachmentsManager(viewModelContext, CanAddObjectsFunc, Guid.Empty);
            // Both attachment-list changes and actualize notifications from the new manager are
            // routed to this view model.
            _attachmentsManager.Attachments.CollectionChanged += CollectionChanged;
            _attachmentsManager.ActualizeNeededChanged += OnActualizeNeededChanged;

            // With no earlier stages, the approval stage gets order _stages.Count + 1 = 1.
            AddStage(TaskKind.Approval);
            IsAdditionalRequests = false;
        }

        /// <summary>
        /// Approval stages receive the shared agreement attachments manager, and other kinds fall
        /// through to the base class.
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

        public override string Title
        {
            get { return string.Format(LocalizationResources.NewAgreementTaskDialogCaption, base.Title); }
        }

        public override string SubmitCommandCaption
        {
            get { return LocalizationResources.GiveAgreementTaskButtonCaption; }
        }

        public IEnumerable<Role> Roles { get; set; }

        private string _selectedRole;
        public string SelectedRole
        {
            get { return _selectedRole; }
            set
            {
                // Setting a non-null role also ticks sign-me-as, and null unticks it.
                _selectedRole = value;
                IsCheckedSignMeAs = _selectedRole != null;
                NotifyOfPropertyChange(nameof(SelectedRole));
                InvalidateCommandsState();
            }
        }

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
        /// Starts false in the constructor and is otherwise changed only by Fill.
        /// </summary>
        public bool IsAdditionalRequests { get; private set; }

        public override void Fill(Workflow workflow)
        {
            base.Fill(workflow);

            // The order matters here. The flag is set first, and SelectedRole's setter then resets
            // it to role != null, so an autosign workflow with a null role ends unticked.
            IsCheckedSignMeAs = workflow.AutosignOptions.Autosign;
            IsAdditionalRequests = workflow.IsAdditionalRequests;
            // The role is read only when autosign is on; otherwise SelectedRole keeps its current
            // value.
            if (IsCheckedSignMeAs)
                SelectedRole = workflow.AutosignOptions.Role;
        }

        private async Task<Tuple<bool, string>> CanAddObjectsFunc(IEnumerable<IObject> selectedObjects)
        {
            // Reuses the sequence when it is already a list, so the two checks below share one
            // materialised collection.
            var objects = selectedObjects as IList<IObject> ?? selectedObjects.ToList();
            var linkedToAgreementTaskObject = (await AttachDocumentHelper.IsLinkedToAgreementTask(objects, _repository, _connectionListener));
            // An object already linked to an agreement task blocks the whole selection with that
            // message, before any access check runs.
            if (linkedToAgreementTaskObject.IsAnyLinked)
                return new Tuple<bool, string>(false, LocalizationResources.AlreadyAttachedToAgreementTask);

            return AttachDocumentHelper.CanAttachDocuments(objects, _repository, AccessLevel.Edit | AccessLevel.Agreement);
        }
    }
}
