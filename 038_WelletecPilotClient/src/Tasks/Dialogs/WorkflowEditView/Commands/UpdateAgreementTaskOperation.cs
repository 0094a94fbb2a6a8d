/*
 * Updates an existing agreement workflow from the edit dialog's state and asks for signatures on
 * its attachments. Execute writes the title, description and attachment list to the workflow
 * through the caller's modifier. It then gathers attachments that are new to the workflow or
 * outdated and in need of actualizing, and runs a per-document signature-request pass behind a
 * progress dialog. Only if that pass is not canceled does it edit stages and tasks in the same
 * modifier. Extra signature requests on existing, non-outdated attachments go through a separate
 * modifier that is applied at once. CanExecute gates the whole operation on dialog state, access
 * rights and the presence of an XPS-like file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.TaskAttachments;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    /// <summary>
    /// Dialog state is read through delegates rather than stored values, so each call sees what the
    /// dialog holds at that moment. The certificate and sign-as fields are filled per signature
    /// pass.
    /// </summary>
    [Obsolete]
    class UpdateAgreementTaskOperation : ITaskOperation
    {
        private readonly IProjectionsRepository _repository;
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly IObject _workFlow;
        private readonly Func<bool> _getIsReadOnly;
        private readonly Func<bool> _getIsDataChanged;
        private readonly Func<string> _getTitle;
        private readonly Func<string> _getDescription;
        private readonly Func<IAttachmentsManager> _getAttachmentsManager;
        private readonly Func<ICollection<StageViewModel>> _stages;
        private readonly Func<IEnumerable<AuditorExecutorItem>> _getAuditors;
        private readonly Func<IEnumerable<TagItem>> _getTags;
        private readonly Func<IMultiSelectManager> _getMultiSelectManager;
        private readonly TaskChangeValidator _validator;
        /// <summary>
        /// Created anew for each non-empty signature pass; ValidateDocument and AddSignatureRequest
        /// read it, so it must exist before the background task starts.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        /// <summary>
        /// PrepareCertificate sets this and the next two fields before per-document callbacks run.
        /// They are never reset, so when no first-stage task is found, values from an earlier pass
        /// stay in place.
        /// </summary>
        private X509Certificate2 _certificate;
        private bool _isCheckedSignMeAs;
        private string _selectedRole;

        public UpdateAgreementTaskOperation(
            IDialogService dialogService,
            IContextWrapper context,
            IObject workFlow,
            Func<bool> getIsReadOnly,
            Func<bool> getIsDataChanged,
            Func<string> getTitle,
            Func<string> getDescription,
            Func<IAttachmentsManager> getAttachmentsManager,
            Func<ICollection<StageViewModel>> stages,
            Func<IEnumerable<AuditorExecutorItem>> getAuditors,
            Func<IMultiSelectManager> getMultiSelectManager,
            Func<IEnumerable<TagItem>> getTags)
        {
            // Every argument is required; a null one fails here rather than when its delegate is
            // first invoked.
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (workFlow == null)
            {
                throw new ArgumentNullException(nameof(workFlow));
            }
            if (getIsReadOnly == null)
            {
                throw new ArgumentNullException(nameof(getIsReadOnly));
            }
            if (getIsDataChanged == null)
            {
                throw new ArgumentNullException(nameof(getIsDataChanged));
            }
            if (getTitle == null)
            {
                throw new ArgumentNullException(nameof(getTitle));
            }
            if (getDescription == null)
            {
                throw new ArgumentNullException(nameof(getDescription));
            }
            if (getAttachmentsManager == null)
            {
                throw new ArgumentNullException(nameof(getAttachmentsManager));
            }
            if (stages == null)
            {
                throw new ArgumentNullException(nameof(stages));
            }
            if (getAuditors == null)
            {
                throw new ArgumentNullException(nameof(getAuditors));
            }
            if (getMultiSelectManager == null)
            {
                throw new ArgumentNullException(nameof(getMultiSelectManager));
            }
            if (getTags == null)
            {
                throw new ArgumentNullException(nameof(getTags));
            }

            _dialogService = dialogService;
            _context = context;
            // The repository is taken from the context once, and the validator below shares it.
            _repository = _context.GetRepository();
            _workFlow = workFlow;
            _getIsReadOnly = getIsReadOnly;
            _getIsDataChanged = getIsDataChanged;
            _getTitle = getTitle;
            _getDescription = getDescription;
            _getAttachmentsManager = getAttachmentsManager;
            _stages = stages;
            _getAuditors = getAuditors;
            _getTags = getTags;
            _getMultiSelectManager = getMultiSelectManager;
            _validator = new TaskChangeValidator(_repository);
        }

        /// <summary>
        /// Each lambda reads the model when invoked, so later edits in the dialog are seen. The
        /// multi-select manager is fixed at construction.
        /// </summary>
        public UpdateAgreementTaskOperation(
            WorkflowViewModelBase model,
            IDialogService dialogService,
            IContextWrapper context,
            IObject workFlow,
            IMultiSelectManager multiSelectManager)
            : this(
                dialogService,
                context,
                workFlow,
                () => model.IsReadonly,
                () => model.IsDataChanged,
                () => model.TaskTitle,
                () => model.TaskDescription,
                () => model.AttachmentsManager,
                () => model.Stages,
                () => model.AuditorsViewModel.ExecutorItems,
                () => multiSelectManager,
                () => model.TagsManager.SortedTags)
        {
        }

        /// <summary>
        /// Returns false when the signature pass is canceled. In that case the workflow edit may
        /// already be in the modifier, but no stage or task edits are added.
        /// </summary>
        public async Task<bool> Execute(IEnumerable<StageViewModel> agreementStages, ITaskModifier modifier, Guid workflowId)
        {
            var attachments = _getAttachmentsManager().Attachments.ToArray();

            var ids = attachments.Select(a => a.StorageItem.Id).ToArray();
            // The workflow edit is queued only when the validator reports a real change for this
            // title, description and id set.
            if (_validator.IsWorkflowUpdateValid(workflowId, _getTitle(), _getDescription(), ids))
            {
                modifier.EditWorkFlow(workflowId).SetTitle(_getTitle()).SetDescription(_getDescription()).SetInitiatorAttachments(ids);
            }

            var changedAttachments = _getAttachmentsManager().Attachments.Where(a => a.IsOutdated && a.IsActualizeNeeded).ToList();

            // Ids of attachments already linked to the workflow as task attachments. The query is
            // lazy, so it is evaluated on each Contains call below.
            var relationsIds = _repository.GetObject(workflowId).Relations.Where(r => r.Type == RelationType.TaskAttachments).Select(r => r.TargetId);
            // Attachments not yet linked to the workflow, that is, newly added in the dialog.
            var clearAttachments = attachments.Where(x => !relationsIds.Contains(x.StorageItem.Id));

            var stages = agreementStages.ToList();
            // Union removes duplicates, so an attachment that is both new and outdated is
            // processed once.
            var allAttachments = clearAttachments.Union(changedAttachments).ToList();
            var result = await AddSignaturesRequests(allAttachments, stages);
            if (result)
            {
                // Runs after the signature pass has completed, not in parallel with it.
                SubmitTask(stages, modifier);
            }
            return result;
        }

        public bool CanExecute()
        {
            // && binds tighter than ||. The operation is therefore blocked when read-only, when
            // both title and description are empty, or when any stage has no executors. A title
            // alone is enough.
            if (_getIsReadOnly() || string.IsNullOrEmpty(_getDescription()) && string.IsNullOrEmpty(_getTitle()) || !_stages().All(stage => stage.ExecutorItems.Count() != 0))
                return false;
            if (!_getIsDataChanged())
                return false;

            if (_getAttachmentsManager().Attachments.Count == 0)
                return false;

            var currentUser = _repository.CurrentPerson();
            if (currentUser == null)
                return false;

            var hasValidXpsFile = false;
            foreach (var attachment in _getAttachmentsManager().Attachments)
            {
                // Attachments without an XPS-like file are ignored. Every attachment that has one
                // needs EditAttributes access, so a single denied attachment blocks the whole
                // operation.
                if (attachment.StorageItem.ActualFileSnapshot.Files.FirstOrDefault(f => FileExtensionHelper.IsXpsAlike(f.Name)) != null)
                {
                    hasValidXpsFile = true;
                    var source = attachment.StorageItem.Source;
                    var documentAccessLevel = attachment.StorageItem.CalcAccess(_repository, currentUser);
                    if (!documentAccessLevel.HasFlag(AccessLevel.EditAttributes))
                        return false;
                }
            }

            // False when no attachment has an XPS-like file, even if access checks passed.
            return hasValidXpsFile;
        }

        /// <summary>
        /// The returned task completes only when the background task reports completion, not when
        /// this method returns.
        /// </summary>
        private Task<bool> AddSignaturesRequests(List<IAttachment> attachments, IEnumerable<StageViewModel> stages)
        {
            // With nothing to sign, the caller proceeds straight to SubmitTask.
            if (!attachments.Any())
                return Task.FromResult(true);

            var tcs = new TaskCompletionSource<bool>();
            // The current person's main position. It is used as the signer's position when signing
            // as oneself.
            var positionId = _context.GetRepository().CurrentPerson().MainPosition();
            // Every executor item must be an ExecutorRoleItem; Cast throws InvalidCastException
            // otherwise. Executors of all passed stages are combined into one signer list for
            // every document.
            var agreementPositions = stages.SelectMany(stage => stage.ExecutorItems.Cast<ExecutorRoleItem>()).Select(x => new PositionSigner(x.ExecutorPositionId, x.Role)).ToList();
            
            // The progress total equals the number of documents. For example, three attachments
            // give a progress range of three increments.
            _progressViewModel = new ProgressViewModel(attachments.Count);
            
            var options = DialogOptions.FixedSizeDialogOptions;
            _dialogService.ShowStandaloneDialog(_progressViewModel, options);
            
            // Must run before StartNew, because AddSignatureRequest reads the sign-as flag, role
            // and certificate that it sets.
            PrepareCertificate();
            
            // For each document, ValidateDocument decides whether to accept, skip or abort, and
            // then AddSignatureRequest runs. The final callback receives whether the run was
            // canceled.
            AgreementTask.AddSignatureRequestsTask.StartNew(attachments, ValidateDocument,
                (document, parameter) => AddSignatureRequest(document, agreementPositions, positionId),
                isCanceled =>
                {
                    // A canceled run closes the progress view with false and makes Execute skip
                    // SubmitTask.
                    var validationPassed = !isCanceled;

                    _progressViewModel?.CloseView(validationPassed);
                    // TrySetResult keeps a second completion callback from throwing.
                    tcs.TrySetResult(validationPassed);
                });
            return tcs.Task;
        }

        /// <summary>
        /// Returns null when no certificate is found or one has to be chosen. AddSignatureRequest
        /// then falls back to requests without signing.
        /// </summary>
        private X509Certificate2 SelectCertificate()
        {
            X509Certificate2 certificate = null;
            try
            {
                certificate = new CertificateLoader().SelectCertificate();
            }
            catch (CertificateNotFoundException)
            {
            }
            catch (NeedChooseCertificateException)
            {
            }
            return certificate;
        }

        /// <summary>
        /// Only stages that already exist as children of the workflow are handled here. Within
        /// those, each executor either gets its existing task edited or a new task created.
        /// </summary>
        private void SubmitTask(IEnumerable<StageViewModel> stages, ITaskModifier modifier)
        {

            // Storage items of all current attachments, used to tell existing links from new ones.
            var allAttachments = _getAttachmentsManager().Attachments.Select(a => a.StorageItem).ToList();
            var changedAttachments = _getAttachmentsManager().Attachments.Where(a => a.IsOutdated && a.IsActualizeNeeded).ToList();

            // This uses _workFlow.Id, not the workflowId passed to Execute; the two are expected
            // to refer to the same workflow.
            var relationsIds = _repository.GetObject(_workFlow.Id).Relations.Where(r => r.Type == RelationType.TaskAttachments).Select(r => r.TargetId);
            var existAttachments = allAttachments.Where(x => relationsIds.Contains(x.Id)).ToList();

            var nStageIds = _workFlow.Children.Select(x => x.ObjectId).ToList();

            // Attachments in the dialog that the workflow does not yet link. Any such attachment
            // sends in-progress tasks back for re-agreement.
            var newAttachments = allAttachments.Except(existAttachments).ToList();

            foreach (var stageVm in stages)
            {
                if (nStageIds.Contains(stageVm.Id))
                {
                    // The stage order is written only when the validator sees a different index
                    // for this stage.
                    if (_validator.IsStageUpdateValid(stageVm.Id, stageVm.Index))
                    {
                        modifier.EditStage(stageVm.Id).SetStageOrder(stageVm.Index);
                    }

                    var stage = _repository.GetObject(stageVm.Id);
                    // Loads the stage's current tasks once, so every executor of the stage can be
                    // matched against them.
                    var tasks = _repository.GetObjects(stage.Children.Select(x => x.ObjectId), null, OperationPriority.Normal).Select(x => x.ToTask()).ToList();
                    int[] auditors = _getAuditors().Select(a => a.ExecutorPositionId).ToArray();

                    foreach (ExecutorItem item in stageVm.ExecutorItems)
                    {
                        // A non-ExecutorRoleItem here throws InvalidCastException.
                        var executor = (ExecutorRoleItem)item;
                        // Tasks are matched to executors by position; an executor whose position
                        // has no task gets a new task.
                        var task = tasks.FirstOrDefault(t => t.GetExecutorPosition() == executor.ExecutorPositionId);
                        if (task != null)
                        {
                            var builder = modifier.Edit(task.Source.Id);
                            // Outdated attachments that need actualizing are removed first and
                            // then the full current list is set. This lets a re-added fresh
                            // version replace its stale link.
                            builder.SetTitle(_getTitle())
                                    .SetDescription(_getDescription())
                                    .SetDeadline(executor.Deadline, executor.IsRelativeDeadline)
                                    .RemoveInitiatorAttachments(changedAttachments.Select(a => a.StorageItem.Id).ToArray())
                                    .SetInitiatorAttachments(_getAttachmentsManager().Attachments.Select(a => a.StorageItem.Id).ToArray())
                                    .SetAuditors(auditors)
                                    .SetTags(_getTags().Select(t => t.Value));
                                      
                            //если была добавлена (или отредактирована) свежая версия документа, необходимо
                            //запустить задачу обратно на повторное согласование
                            if ((changedAttachments.Any() || newAttachments.Any()) && task.State == State.InProgress)
                            {
                                // Returning is attached to the same builder, so it is saved
                                // together with the edits above.
                                var taskReturningHandler = new TaskReturningHandler(_repository, _dialogService);
                                taskReturningHandler.ReturnTask(task, LocalizationResources.TaskChangedAttachmentsActualized, builder);
                            }
                        }
                        else
                        {
                            // A new task starts InProgress in the first stage, or when no task in
                            // the stage is still Assigned. Otherwise it waits as Assigned. For
                            // example, a stage 2 where one task is Assigned gets an Assigned task.
                            var state = State.Assigned;
                            if (stageVm.Index == 1 || tasks.FirstOrDefault(t => t.State == State.Assigned) == null)
                            {
                                state = State.InProgress;
                            }

                            // The InProgress argument here is overridden by SetState(state)
                            // further down the chain. The new task starts in the validation phase
                            // as an agreement task with all current attachments.
                            modifier.NewTask(
                                    stageVm.Id,
                                    _workFlow.Id,
                                    executor.ExecutorPositionId,
                                    DateTime.MinValue,
                                    true,
                                    State.InProgress)
                                .SetDeadline(executor.Deadline, executor.IsRelativeDeadline)
                                .SetValidationPhase(true)
                                .SetState(state)
                                .SetKind(TaskKind.Agreement)
                                .SetAuditors(auditors.ToArray())
                                .SetInitiatorAttachments(allAttachments.Select(a => a.Id))
                                .SetExecutorRole(executor.Role)
                                .SetSelectedRole(executor.SelectedRole)
                                .SetTags(_getTags().Select(t => t.Value));
                        }
                    }

                    // Outdated attachments are left out of additional requests; they were handled
                    // in the signature pass.
                    var attachmentsForSign = _getAttachmentsManager().Attachments.Where(a => a.IsOutdated).Select(a => a.StorageItem).ToList();

                    // Existing, non-outdated attachments get additional requests for this stage's
                    // executors.
                    AddAdditionalSignatureDefinitions(existAttachments.Except(attachmentsForSign), stageVm.ExecutorItems);


                }
            }
        }
        
        /// <summary>
        /// Every non-read-only executor gets one additional request on each attachment's XPS-like
        /// files.
        /// </summary>
        private void AddAdditionalSignatureDefinitions(IEnumerable<IObject> editAttachments, IEnumerable<ExecutorItem> executors)
        {
            var attachments = editAttachments.ToList();
            // Without attachments no modifier is created and nothing is applied.
            if (!attachments.Any())
                return;

            var hasChanges = false;
            // This uses a separate modifier with Allow, which is applied immediately. It
            // is not part of the caller's modifier, so it is saved independently of the task
            // edits.
            var modifier = _repository.NewModifier(MergeChangePolicy.Allow);

            // A foreach with an explicit type casts each item, so a non-ExecutorRoleItem throws
            // here. Read-only executors are skipped.
            foreach (ExecutorRoleItem executor in executors.Where(e => !e.IsReadonly))
            {
                foreach (var attachment in attachments)
                {
                    hasChanges = true;
                    // Each request gets a fresh spot id and is marked additional. It also carries
                    // the executor's position, role and name.
                    modifier.EditObject(attachment.Id).AddSignatureRequest(f => FileExtensionHelper.IsXpsAlike(f.Name),
                        new DSignatureRequest
                        {
                            Id = SignatureUtils.NewSpotId(),
                            DatabaseId = _context.GetRepository().GetDatabaseId(),
                            PositionId = executor.ExecutorPositionId,
                            Role = executor.Role,
                            RequestedSigner = executor.PersonName,
                            IsAdditional = true
                        });
                }

            }
            // Apply runs only when at least one request was added, so no executor or no attachment
            // means no apply.
            if (hasChanges)
                modifier.Apply();
        }

        private bool GetIsCheckedSignedMeAs(ITask task)
        {
            DValue val;
            // False when the attribute is missing; otherwise its value goes through
            // Convert.ToBoolean.
            return task.Attributes.TryGetValue("IsCheckedSignMeAs B5DC6759-C0F2-485C-9707-C261FE2977E3", out val) && Convert.ToBoolean(val.Value);
        }

        private string GetSelectedRole(ITask task)
        {
            DValue val;
            task.Attributes.TryGetValue("SelectedRole 8F3A3A68-1C0E-4BA1-9BF2-79F8830ECAC7", out val);
            // Null when the task has no such attribute.
            return val?.StrValue;
        }

        /// <summary>
        /// The returned task completes when the multi-select manager invokes its callback, not when
        /// this method returns.
        /// </summary>
        private Task AddSignatureRequest(IAttachment document, IEnumerable<PositionSigner> agreementPositions, int positionId)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Shows the current document's title in the progress dialog.
            _dialogService.OnUiThread(() =>
            {
                _progressViewModel.InfoMessage = document.Title;
            });

            // Signing happens only when sign-as was set on the first stage's task and a
            // certificate was found. Otherwise requests are added without a signature.
            if (_isCheckedSignMeAs && _certificate != null)
            {
                var positionSigner = new PositionSigner(positionId, _selectedRole);
                // The current position with the selected role is added to the signer list and also
                // signs right away with the chosen certificate.
                _getMultiSelectManager().AddSignatureRequestsAndSignAsync(new[] { new DocumentObject(document.StorageItem, true) },
                    agreementPositions.Union(new[] { new PositionSigner(positionId, _selectedRole) }), positionSigner, _certificate, () => { tcs.SetResult(true); });
            }
            else
            {
                _getMultiSelectManager().AddSignatureRequestsAsync(new[] { new DocumentObject(document.StorageItem, true) }, agreementPositions, () => { tcs.SetResult(true); });
            }

            // The progress count advances once the request has started, not when its callback has
            // fired.
            _dialogService.OnUiThreadAsync(() => _progressViewModel.IncrementProgress());
            return tcs.Task;
        }

        /// <summary>
        /// Reads sign-as settings from the first task of the dialog's first stage. The certificate
        /// prompt appears only when that flag is set.
        /// </summary>
        private void PrepareCertificate()
        {
            // This uses the dialog's stage list, not the stages passed to AddSignaturesRequests.
            var firstStage = _stages().FirstOrDefault();
            if (firstStage != null)
            {
                var root = _repository.GetObject(firstStage.Id);
                // Only the first child of the stage is consulted, even when the stage holds
                // several tasks.
                var approve = _repository.GetObjects(root.Children.Select(x => x.ObjectId), null, OperationPriority.Normal).FirstOrDefault();
                if (approve != null)
                {
                    var task = approve.ToTask();
                    _isCheckedSignMeAs = GetIsCheckedSignedMeAs(task);
                    _selectedRole = GetSelectedRole(task);
                    if (_isCheckedSignMeAs)
                    {
                        _certificate = SelectCertificate();
                    }
                }
            }
        }

        /// <summary>
        /// Each document must finish with a call on the validation token, either here or from the
        /// dialog shown at the end.
        /// </summary>
        private void ValidateDocument(IAttachment document, IValidationCompleteToken documentValidationToken)
        {
            bool isTaskCanceled = false;
            // The cancel flag lives on the progress view model, so it is read through the UI
            // thread before it is tested.
            _dialogService.OnUiThread(() => { isTaskCanceled = _progressViewModel != null && _progressViewModel.IsCanceled; });
            if (isTaskCanceled)
            {
                // Cancelling stops the whole run, not just this document.
                documentValidationToken.RaiseValidationCompleted(TaskValidationAction.AbortTask);
                return;
            }

            // A document counts as signed if any file in its current snapshot is a signature file
            // or carries signatures.
            var hasDocumentSignatures = document.StorageItem.ActualFileSnapshot.Files.Any(f => FileExtensionHelper.IsDigitalSignatureFile(f.Name) || f.Signatures.Any());
            if (!hasDocumentSignatures)
            {
                // Unsigned documents are accepted without asking the user.
                documentValidationToken.RaiseValidationCompleted(TaskValidationAction.Accept);
                return;
            }

            // The prompt offers to create a new signature request or to skip the conflicted
            // document.
            var titles = new TaskDialogTitlesInfo
            {
                Title = LocalizationResources.CreatingSignatureRequestsTitle,
                SubTitle = string.Format(LocalizationResources.DocumentHasSignaturesConflictStringFormat, document.Title),
                ContinueTitle = LocalizationResources.CreateNewSignatureRequestTitle,
                ContinueSubtitle = LocalizationResources.CreateNewSignatureRequestSubTitle,
                SkipTitle = LocalizationResources.SkipConflictedDocumentTitle,
                SkipSubtitle = string.Empty
            };

            // The token is handed to the dialog, so the outcome for this document is raised from
            // there.
            var taskDialogViewModel = new TasksNext.Agreement.AgreementTaskDialogViewModel(document.Title, documentValidationToken, titles);
            // The dialog is shown asynchronously on the UI thread, and this method returns without
            // waiting for the user.
            _dialogService.OnUiThreadAsync(() => _dialogService.ShowDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions));
        }
    }
}
