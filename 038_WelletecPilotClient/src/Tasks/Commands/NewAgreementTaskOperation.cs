/*
 * Creates agreement tasks for workflow stages after first adding signature requests to every
 * attached document. Execute optionally checks that a signing certificate exists. It then runs
 * AddSignaturesRequestAsync, which shows a progress dialog while a background batch validates each
 * attachment with ValidateDocument and adds requests through AddSignatureRequest. Only when that
 * batch finishes without cancellation does Execute record one stage per StageViewModel through
 * SubmitTask. View-model values are read through delegates at call time, so they reflect the
 * current model. _isWorking blocks CanExecute during a run, and _progressViewModel is shared by
 * the batch callbacks, validation and per-document progress updates.
 */
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.TaskAttachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.Tasks.Dialogs;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Dialogs.ActionDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands.TaskOperations;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Signatures;
using System.Security.Cryptography.X509Certificates;

namespace Welletec.Pilot.Client.Tasks.Commands
{
    [Obsolete]
    class NewAgreementTaskOperation : ITaskOperation
    {
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly Func<bool> _getIsReadOnly;
        private readonly Func<string> _getTitle;
        private readonly Func<string> _getDescription;
        private readonly Func<IAttachmentsManager> _getAttachmentsManager;
        private readonly Func<ICollection<StageViewModel>> _stages;
        private readonly Func<IEnumerable<AuditorExecutorItem>> _getAuditors;
        private readonly Func<IMultiSelectManager> _getMultiSelectManager;

        private readonly Func<bool> _getIsCheckedSignMeAs;
        private readonly Func<string> _getSelectedRole;
        private readonly Func<bool> _getIsAdditionalRequests;
        private readonly Func<ITagsManager> _getTagsManager;
        private readonly IObjectSecurity _objectSecurity;
        /// <summary>
        /// Replaced on each run that proceeds past certificate selection; validation and the
        /// per-document callbacks read this instance to report progress and detect cancellation.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// True from the start of Execute until it returns, so CanExecute reports false while a run
        /// is in progress.
        /// </summary>
        private bool _isWorking;

        public NewAgreementTaskOperation(
           IDialogService dialogService,
           IContextWrapper context,
           Func<bool> getIsReadOnly,
           Func<string> getTitle,
           Func<string> getDescription,
           Func<IAttachmentsManager> getAttachmentsManager,
           Func<ICollection<StageViewModel>> stages,
           Func<IEnumerable<AuditorExecutorItem>> getAuditors,
           Func<IMultiSelectManager> getMultiSelectManager,
           Func<bool> getIsCheckedSignMeAs,
           Func<string> getSelectedRole,
           Func<bool> getIsAdditionalRequests,
           Func<ITagsManager> getTagsManager,
           IObjectSecurity objectSecurity)
        {
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (getAttachmentsManager == null)
                throw new ArgumentNullException(nameof(getAttachmentsManager));
            if (stages == null)
                throw new ArgumentNullException(nameof(stages));
            if (getAuditors == null)
                throw new ArgumentNullException(nameof(getAuditors));
            if (getMultiSelectManager == null)
                throw new ArgumentNullException(nameof(getMultiSelectManager));
            if (getTagsManager == null)
                throw new ArgumentNullException(nameof(getTagsManager));

            _dialogService = dialogService;
            _context = context;

            // The repository is taken once here and reused by AddAdditionalSignatureDefinitions
            // for lookups and new modifiers.
            _repository = _context.GetRepository();
            _getIsReadOnly = getIsReadOnly;
            _getTitle = getTitle;
            _getDescription = getDescription;
            _getAttachmentsManager = getAttachmentsManager;
            _stages = stages;
            _getAuditors = getAuditors;
            _getMultiSelectManager = getMultiSelectManager;
            _getIsCheckedSignMeAs = getIsCheckedSignMeAs;
            _getSelectedRole = getSelectedRole;
            _getIsAdditionalRequests = getIsAdditionalRequests;
            _getTagsManager = getTagsManager;
            _objectSecurity = objectSecurity;
        }

        /// <summary>
        /// Each delegate reads the matching model property when invoked, so later edits in the view
        /// model are seen. The multi-select manager is captured as given, and object security is
        /// fetched once at construction.
        /// </summary>
        public NewAgreementTaskOperation(IMixedWorkflowViewModel model, IDialogService dialogService, IContextWrapper context, IMultiSelectManager multiSelectManager)
            : this(
                dialogService, context,
                () => model.IsReadonly, () => model.TaskTitle,
                () => model.TaskDescription,
                () => model.AttachmentsManager,
                () => model.Stages,
                () => model.Auditors,
                () => multiSelectManager,
                () => model.IsCheckedSignMeAs,
                () => model.SelectedRole,
                () => model.IsAdditionalRequests,
                () => model.TagsManager,
                context.GetRepository().GetObjectSecurity())
        {
        }

        public async Task<bool> Execute(IEnumerable<StageViewModel> agreementStages, ITaskModifier modifier, Guid workflowId)
        {
            _isWorking = true;
            
            // When signing is requested but no certificate is installed, the user gets an error
            // and nothing is added or submitted.
            if (_getIsCheckedSignMeAs() && !IsSigningCertificateAvaliable())
            {
                _dialogService.ShowError(XpsRender.LocalizationResources.NoSigningCertificateAvaliable, VisualElements.Properties.Resources.SigningExceptionContext, new NoSigningCertificateDialog());
                _isWorking = false;
                return false;
            }

            var stages = agreementStages.ToList();
            // Every executor of every stage becomes a signer, so two stages with 2 and 1 executors
            // give 3 requested signers on each attachment. Cast throws if an executor item is not
            // an ExecutorRoleItem.
            var agreementPositions = stages.SelectMany(stage => stage.ExecutorItems.Cast<ExecutorRoleItem>())
                .Select(x => new PositionSigner(x.ExecutorPositionId, x.Role)).ToList();
            // Stages are recorded only after all attachments were processed and the batch was not
            // canceled; on false the modifier is left untouched.
            if (!await AddSignaturesRequestAsync(agreementPositions))
            {
                _isWorking = false;
                return false;
            }

            // SubmitTask only records changes in the caller's modifier; nothing here applies it.
            foreach (var stage in stages)
            {
                SubmitTask(modifier, workflowId, stage);
            }

            _isWorking = false;
            return true;
        }

        public bool CanExecute()
        {
            // Requires a non-empty title or description, and at least one executor in every stage;
            // an empty stage list passes the All check.
            var canAttach = !_isWorking && !_getIsReadOnly() && (!string.IsNullOrEmpty(_getDescription()) || !string.IsNullOrEmpty(_getTitle()))
                            && _stages().All(stage => stage.ExecutorItems.Count() != 0);
            if (_getAttachmentsManager().Attachments.Count == 0) return false;
            // The single & means the helper runs even when canAttach is false; the result is true
            // only when Item1 and canAttach are both true.
            return TasksNext.Agreement.AttachDocumentHelper.CanAttachDocuments(
                _getAttachmentsManager().Attachments.Select(o => o.StorageItem),
                _context.GetRepository(), AccessLevel.Edit | AccessLevel.Agreement).Item1 & canAttach;
        }

        private Task<bool> AddSignaturesRequestAsync(IEnumerable<PositionSigner> agreementPositions)
        {
            // The current person's main position is used both to skip re-signing documents already
            // signed by it and as the signer when signing in person.
            var positionId = _context.GetRepository().CurrentPerson().MainPosition();

            // The returned task is completed from the batch completion callback, not when this
            // method returns.
            var tcs = new TaskCompletionSource<bool>();

            X509Certificate2 certificate = null;
            if (_getIsCheckedSignMeAs())
            {
                certificate = SelectCertificate();
            }
            // Proceeds when signing is off, or when a certificate was picked; a canceled or failed
            // picker returns null and falls to the else branch.
            if (!_getIsCheckedSignMeAs() || certificate != null)
            {
                // The progress total is the attachment count, matching one IncrementProgress per
                // document in AddSignatureRequest.
                _progressViewModel = new ProgressViewModel(_getAttachmentsManager().Attachments.Count);
                var dialogOptions = DialogOptions.FixedSizeDialogOptions;
                // The progress dialog is shown standalone, without a result, so this method does
                // not block on it. The completion callback below closes it.
                _dialogService.ShowStandaloneDialog(_progressViewModel, dialogOptions);
                Dialogs.WorkflowEditView.AgreementTask.AddSignatureRequestsTask.StartNew(
                    _getAttachmentsManager().Attachments,
                    ValidateDocument,
                    (document, signatureRequestKind) =>
                    {
                        // With additional requests on, regular requests become virtual, which
                        // routes them to the IsAdditional definitions path in AddSignatureRequest.
                        if (signatureRequestKind == SignatureRequestKind.AddRegular && _getIsAdditionalRequests())
                        {
                            signatureRequestKind = SignatureRequestKind.AddVirtual;
                        }
                        return AddSignatureRequest(document, agreementPositions, positionId, certificate, signatureRequestKind);
                    },
                    isCanceled =>
                    {
                        // A canceled batch maps to false; TrySetResult tolerates a second
                        // completion without throwing.
                        var result = !isCanceled;
                        _progressViewModel?.CloseView(result);
                        tcs.TrySetResult(result);
                    });
            }
            else
            {
                // A canceled certificate choice resolves to false before any request is added.
                _progressViewModel?.CloseView(false);
                tcs.TrySetResult(false);
            }
            return tcs.Task;
        }

        protected virtual bool IsSigningCertificateAvaliable()
        {
            // Protected virtual, so a subclass can replace the certificate store check.
            return new CertificateLoader().IsAnyCertificateAvaliable();
        }

        /// <summary>
        /// Shows the certificate picker on the UI thread and blocks the calling thread on the event
        /// until the picker returns; any exception from the picker yields null, which the caller
        /// treats as a cancel.
        /// </summary>
        protected virtual X509Certificate2 SelectCertificate()
        {
            X509Certificate2 selectedCertificate = null;
            var handle = new AutoResetEvent(false);
            _dialogService.OnUiThread(() =>
            {
                try
                {
                    selectedCertificate = new CertificateLoader().SelectCertificate();
                }
                catch (Exception)
                {
                }
                // Set after the try block, so the waiting thread is released even when the picker
                // throws.
                handle.Set();
            });
            handle.WaitOne();

            return selectedCertificate;
        }

        /// <summary>
        /// Adds requests for one document along one of three paths: virtual additional definitions,
        /// plain requests, or requests plus an immediate signature by the current position. The
        /// returned task completes when the chosen path calls back.
        /// </summary>
        private Task AddSignatureRequest(IAttachment document, IEnumerable<PositionSigner> agreementPositions, int positionId,
            X509Certificate2 certificate, SignatureRequestKind? signatureRequestKind)
        {
            var tcs = new TaskCompletionSource<bool>();

            _dialogService.OnUiThread(() => { _progressViewModel.InfoMessage = document.Title; });

            // Virtual path: definitions are written straight into the document through the
            // repository instead of through the multi-select manager.
            if (signatureRequestKind == SignatureRequestKind.AddVirtual)
            {
                var role = _getSelectedRole();
                var spotId = SignatureUtils.NewSpotId();

                AddAdditionalSignatureDefinitions(document.StorageItem, agreementPositions);

                if (_getIsCheckedSignMeAs())
                {
                    // If any file already carries a completed signature from the current position,
                    // no own request is added and nothing is signed again.
                    if (!document.StorageItem.ActualFileSnapshot.Files.Any(x => x.Signatures.Any(s => s.PositionId == positionId && s.Sign != null)))
                    {
                        // The same spotId is given to the added request and to
                        // SignerWithoutRequest below, linking the new signature to that request.
                        AddAdditionalSignatureDefinitions(document.StorageItem,
                            new[] { new PositionSigner(positionId, role) },
                            spotId);

                        _getMultiSelectManager().SignAsync(new[] { new DocumentObject(document.StorageItem, isActual: true) },
                            new SignerWithoutRequest(spotId), certificate, () => tcs.SetResult(true));
                    }
                    else
                    {
                        tcs.SetResult(true);
                    }
                }
                else
                {
                    tcs.SetResult(true);
                }

                // Progress counts the document once its work is queued, not when the signing
                // callback fires.
                _dialogService.OnUiThreadAsync(() => { _progressViewModel.IncrementProgress(); });

                return tcs.Task;
            }
            else if (!_getIsCheckedSignMeAs())
            {
                _getMultiSelectManager().AddSignatureRequestsAsync(
                    new[] { new DocumentObject(document.StorageItem, isActual: true) },
                    agreementPositions, () => tcs.SetResult(true));
            }
            else
            {
                // Signing path: the current position is added to the requested signers and then
                // signs as that same position and role.
                var role = _getSelectedRole();
                var selectedPosition = new PositionSigner(positionId, role);
                _getMultiSelectManager().AddSignatureRequestsAndSignAsync(new[] { new DocumentObject(document.StorageItem, isActual: true) },
                    agreementPositions.Union(new[] { new PositionSigner(positionId, role) }), selectedPosition, certificate, () => tcs.SetResult(true));
            }

            _dialogService.OnUiThreadAsync(() => { _progressViewModel.IncrementProgress(); });

            return tcs.Task;
        }

        /// <summary>
        /// Collects the requests for all positions in one modifier and adds each request to every
        /// XPS-like file of the attachment; the modifier is applied only if at least one position
        /// was given. Without spotId each position gets its own new spot id; with one, every
        /// request shares it.
        /// </summary>
        private void AddAdditionalSignatureDefinitions(IObject attachment, IEnumerable<PositionSigner> agreementPositions, Guid? spotId = null)
        {
            var anyChanges = false;
            var modifier = _repository.NewModifier();
            foreach (var agreementPosition in agreementPositions)
            {
                anyChanges = true;
                var org = _repository.GetOrganisationUnit(agreementPosition.PositionId);
                var person = _repository.GetPersonOnOrganisationUnit(agreementPosition.PositionId);
                var position = OrganisationUtils.GetTitle(org, person);
                var databaseId = _context.GetRepository().GetDatabaseId();
                var builder = modifier.EditObject(attachment.Id);
                Predicate<INFile> predicate = (p) => p.Name.IsXpsAlike();
                
                builder.AddSignatureRequest(predicate,
                    new DSignatureRequest()
                    {
                        Id = spotId ?? SignatureUtils.NewSpotId(),
                        DatabaseId = databaseId,
                        PositionId = agreementPosition.PositionId,
                        Role = agreementPosition.Role,
                        RequestedSigner = position,
                        IsAdditional = true
                    });
            }

            if (anyChanges)
                modifier.Apply();
        }

        private void ValidateDocument(IAttachment document, IValidationCompleteToken documentValidationToken)
        {
            var isTaskCanceled = false;
            // The cancel flag is read synchronously on the UI thread, so the check below sees the
            // value at this moment.
            _dialogService.OnUiThread(() => { isTaskCanceled = _progressViewModel != null && _progressViewModel.IsCanceled; });

            if (isTaskCanceled)
            {
                // A cancel in the progress dialog aborts the whole batch instead of skipping this
                // document.
                documentValidationToken.RaiseValidationCompleted(TaskValidationAction.AbortTask);
                return;
            }

            // A signature file or any existing signature on a current file counts as a conflict.
            var hasSignatureRequest = document.StorageItem.ActualFileSnapshot.Files.Any(f => f.Name.IsDigitalSignatureFile() || f.Signatures.Any());
            if (hasSignatureRequest)
            {
                var titlesInfo = new TaskDialogTitlesInfo
                {
                    Title = LocalizationResources.CreatingSignatureRequestsTitle,
                    SubTitle = string.Format(LocalizationResources.DocumentHasSignaturesConflictStringFormat, document.Title),

                    ContinueTitle = LocalizationResources.CreateNewSignatureRequestTitle,
                    ContinueSubtitle = LocalizationResources.CreateNewSignatureRequestSubTitle,
                    SkipTitle = LocalizationResources.SkipConflictedDocumentTitle,
                    SkipSubtitle = string.Empty

                };

                // The dialog view model receives the token and raises completion from the user's
                // choice to continue or skip, so this method returns without raising it.
                var taskDialogViewModel = new TasksNext.Agreement.AgreementTaskDialogViewModel(document.Title, documentValidationToken, titlesInfo);
                _dialogService.OnUiThreadAsync(() => { _dialogService.ShowDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions); });
                return;
            }
            // Documents without signatures or signature files are accepted without prompting.
            documentValidationToken.RaiseValidationCompleted(TaskValidationAction.Accept);
        }

        private void SubmitTask(ITaskModifier modifier, Guid workflowId, StageViewModel stage)
        {
            // Tags are read once per stage and given to each of its tasks.
            var tags = _getTagsManager().SortedTags.Select(t => t.Value).ToList();
            var newState = modifier.NewStage(stage.Id, workflowId, stage.Index);
            foreach (ExecutorRoleItem executor in stage.ExecutorItems)
            {
                // A missing deadline becomes DateTime.MaxValue; a set one is converted to UTC
                // before storing.
                var deadline = executor.Deadline == null ? DateTime.MaxValue : executor.Deadline.Value.ToUniversalTime();
                var auditors = _getAuditors().Select(a => a.ExecutorPositionId);
                // Only tasks of the stage with Index 1 start InProgress; tasks in later stages,
                // such as Index 2, start Assigned.
                var state = stage.Index == 1 ? State.InProgress : State.Assigned;
                // NewTask is given InProgress as a placeholder. The chained SetState and
                // SetKind then set the computed state and Agreement.
                modifier.NewTask(newState.Id, workflowId, executor.ExecutorPositionId, default(DateTime), true, State.InProgress)
                        .SetDeadline(deadline, executor.IsRelativeDeadline)
                        .SetValidationPhase(true)
                        .SetState(state).SetKind(TaskKind.Agreement)
                        .SetAuditors(auditors.ToArray())
                        .SetInitiatorAttachments(_getAttachmentsManager().Attachments.Select(a => a.StorageItem.Id))
                        .SetExecutorRole(executor.Role)
                        .SetIsCheckedSignMeAs(_getIsCheckedSignMeAs())
                        .SetSelectedRole(_getSelectedRole())
                        .SetTags(tags);
            }
        }
    }
}
