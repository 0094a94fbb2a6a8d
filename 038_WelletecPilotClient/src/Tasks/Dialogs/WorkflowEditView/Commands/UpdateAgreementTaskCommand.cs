/*
 * Updates an existing agreement workflow from the edit view and attaches signature requests to its
 * documents. Execute queues workflow edits on a task modifier, then runs signature-request
 * creation for new and outdated attachments as a background task with a progress dialog; each
 * document is first validated, which may ask the user about existing signatures. When that task
 * finishes without cancellation, SubmitTask adds stage and executor-task edits to the same
 * modifier, applies it and closes the view. Execute must therefore run before SubmitTask, which
 * reuses the modifier and progress model Execute created. A connection listener reloads the
 * workflow folder id whenever the connection comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.Tasks.Commands;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Dialogs.DialogService;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Commands
{
    class UpdateAgreementTaskCommand : SimpleCommand
    {
        private readonly IDialogService _dialogService;
        private readonly IProjectionsRepository _repository;
        private readonly IContextWrapper _context;
        private readonly LocalStorage.IConnectionListener _connectionListener;
        private readonly IObject _workFlow;
        private readonly Func<bool> _getIsReadOnly;
        private readonly Func<bool> _getIsDataChanged;
        private readonly Func<string> _getTitle;
        private readonly Func<string> _getDescription;
        private readonly Func<IAttachmentsManager> _getAttachmentsManager;
        /// <summary>
        /// Returns the view's current stage list on each call; stages whose ids are not children of
        /// the workflow are skipped in SubmitTask.
        /// </summary>
        private readonly Func<ICollection<StageViewModel>> _stages;
        private readonly Func<IEnumerable<AuditorExecutorItem>> _getAuditors;
        private readonly Action _closeView;
        private readonly Func<IEnumerable<TagItem>> _getTags;
        private readonly Func<IMultiSelectManager> _getMultiSelectManager;
        /// <summary>
        /// Tells whether the workflow's title, description, attachments or stage order differ from
        /// what the repository holds, so unchanged values are not written.
        /// </summary>
        private readonly ClientCore.TaskChangeValidator _validator;
        /// <summary>
        /// Created by each signature run and shared by the per-document callbacks, the cancellation
        /// check and the completion handler.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        /// <summary>
        /// Created anew by each Execute and applied only in SubmitTask, so workflow, stage and task
        /// edits go out in one Apply, and only if the signature run was not canceled.
        /// </summary>
        private TaskModifier _modifier;

        /// <summary>
        /// Null while the folder is loading, Guid.Empty if loading failed, otherwise the loaded
        /// folder's id.
        /// </summary>
        private Guid? _wfFolderId;

        /// <summary>
        /// Signing settings read from the first stage's first task by PrepareCertificate; they keep
        /// their earlier values when a run has no attachments or the stage has no task.
        /// </summary>
        private X509Certificate2 _certificate;
        private bool _isCheckedSignMeAs;
        private string _selectedRole;

        public UpdateAgreementTaskCommand
            (IDialogService dialogService,
            IContextWrapper context,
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
            Func<IMultiSelectManager> getMultiSelectManager,
            Func<IEnumerable<TagItem>> getTags)
        {
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));
            if (context == null)
                throw new ArgumentNullException(nameof(context));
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

            if (getMultiSelectManager == null)
                throw new ArgumentNullException(nameof(getMultiSelectManager));
            if (getTags == null)
                throw new ArgumentNullException(nameof(getTags));

            _dialogService = dialogService;
            _context = context;
            // The listener is created for the UI dispatcher, so ConnectionStateChanged is raised
            // there.
            _connectionListener = _context.GetConnectionListener(_dialogService.UiThreadDispatcher);
            _connectionListener.ConnectionStateChanged += ConnectionStateChanged;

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
            _getMultiSelectManager = getMultiSelectManager;
            // The validator compares proposed values with the repository's current objects.
            _validator = new ClientCore.TaskChangeValidator(_repository);
        }

        /// <summary>
        /// Wraps the model in lambdas, so every getter reads the model's live values when the
        /// command runs, not the values at construction time.
        /// </summary>
        public UpdateAgreementTaskCommand(
            WorkflowViewModelBase model,
            IDialogService dialogService,
            IContextWrapper context,
            IProjectionsRepository repository,
            IObject workFlow,
            IMultiSelectManager multiSelectManager
        )
            : this(
                dialogService,
                context,
                repository,
                workFlow,
                () => model.IsReadonly,
                () => model.IsDataChanged,
                () => model.TaskTitle,
                () => model.TaskDescription,
                () => model.AttachmentsManager,
                () => model.Stages,
                () => model.AuditorsViewModel.ExecutorItems,
                () => model.CloseView(true),
                () => multiSelectManager,
                () => model.TagsManager.SortedTags)
        {
        }

        public override void Execute()
        {
            // A fresh modifier per run keeps edits from an earlier, canceled run out of this one.
            _modifier = _repository.NewTaskModifier();

            // Snapshot of the current attachments; its ids become the workflow's full initiator
            // attachment set.
            IAttachment[] editList = _getAttachmentsManager().Attachments.ToArray();
            Guid[] editedIds = editList.Select(a => a.StorageItem.Id).ToArray();

            if (_validator.IsWorkflowUpdateValid(_workFlow.Id, _getTitle(),
                _getDescription(), editedIds))
            {
                //изменили заголовок или документы инициатора
                _modifier
                    .EditWorkFlow(_workFlow.Source.Id)
                    .SetTitle(_getTitle())
                    .SetDescription(_getDescription())
                    .SetInitiatorAttachments(editedIds);
            }

            // Relation ids are a deferred query, evaluated against the repository's current
            // workflow when newAttachments is enumerated. Example: with A already linked and B
            // just added, and A outdated and needing actualization, the list passed on holds B and
            // A; Union drops duplicates under the attachments' own equality.
            List<IAttachment> attachments = _getAttachmentsManager().Attachments.Where(a => a.IsOutdated && a.IsActualizeNeeded).ToList();
                //все измененные документы
            IEnumerable<Guid> relationsIds = _repository.GetObject(_workFlow.Id).Relations.Where(r => r.Type == RelationType.TaskAttachments).Select(r => r.TargetId);
            //id всех привязанных документов
            IEnumerable<IAttachment> newAttachments = editList.Where(x => !relationsIds.Contains(x.StorageItem.Id));
            //новые добавленные к существующему вф документы

            AddSignaturesRequests(newAttachments.Union(attachments).ToList());
        }

        public override bool CanExecute()
        {
            // Computed before the early returns. It requires an editable view, a title or
            // description, and at least one executor in every stage.
            bool stagesIsValid = !_getIsReadOnly() && (!string.IsNullOrEmpty(_getDescription()) || !string.IsNullOrEmpty(_getTitle()))
                && _stages().All(stage => stage.ExecutorItems.Count() != 0);
            bool hasChanges = _getIsDataChanged();

            if(!hasChanges)
            {
                return false;
            }

            if(_getAttachmentsManager().Attachments.Count == 0)
            {
                return false;
            }

            // Set once any attachment has an XPS-like file. An XPS-like attachment without Edit
            // access, or a missing current person, disables the command at once. Example: one
            // PDF-only attachment and one editable XPS-like attachment give true if the stages are
            // valid; the PDF alone gives false.
            bool someFileChangedAndHasRights = false;
            foreach (var attachment in _getAttachmentsManager().Attachments)
            {
                var person = _repository.CurrentPerson();
                if (person == null)
                {
                    return false;
                }

                if (attachment.StorageItem.ActualFileSnapshot.Files.FirstOrDefault(f => FileExtensionHelper.IsXpsAlike(f.Name)) != null)
                {
                    someFileChangedAndHasRights = true;
                    var hasAccess = attachment.StorageItem.CalcAccess(_repository, person);
                    if (!hasAccess.HasFlag(AccessLevel.Edit))
                        return false;
                }
            }

            return someFileChangedAndHasRights && stagesIsValid;
        }

        private void AddSignaturesRequests(List<IAttachment> attachments)
        {
            // The current person's main position, used as the signer when signing on the user's
            // behalf.
            int positionId = _context.GetRepository().CurrentPerson().MainPosition();
            // Signers come from every executor of every stage. Each executor must be an
            // ExecutorRoleItem, or Cast throws when ToList runs.
            var agreementPositions = _stages().SelectMany(stage => stage.ExecutorItems.Cast<ExecutorRoleItem>()).Select(x => new PositionSigner(x.ExecutorPositionId, x.Role)).ToList();
            _progressViewModel = new ProgressViewModel(attachments.Count);
            DialogOptions dlgOptions = DialogOptions.FixedSizeDialogOptions;
            // The progress dialog is sized by the attachment count, and each processed document
            // increments it.
            _dialogService.ShowStandaloneDialog(_progressViewModel, dlgOptions);

            if (attachments.Any())
            {
                // The certificate prompt appears only when there is something to sign.
                PrepareCertificate();
            }

            // The per-document callback ignores its second parameter and passes the same signer
            // list and position for every document.
            Task.Factory.StartNew(
              () => AddSignatureRequestsTask.StartNew(attachments, ValidateDocument, (document, parameter) => AddSignatureRequest(document, agreementPositions, positionId), OnAddingRequestsTaskCompleted));
           
        }

        private X509Certificate2 SelectCertificate()
        {
            // Returns null when no certificate is found or a choice is required, which turns off
            // signing in AddSignatureRequest.
            X509Certificate2 result = null;
            try
            {
                result = new CertificateLoader().SelectCertificate();
            }
            catch (CertificateNotFoundException)
            {
            }
            catch (NeedChooseCertificateException)
            {
            }

            return result;
        }

        /// <summary>
        /// Runs off the UI thread, so closing the progress view and submitting are marshalled to
        /// it. The workflow is saved only when the run was not canceled.
        /// </summary>
        private void OnAddingRequestsTaskCompleted(bool isCanceled)
        {
            bool successfull = !isCanceled;
            _dialogService.OnUiThreadAsync(() =>
                {
                    _progressViewModel.CloseView(successfull);
                    if (successfull)
                        SubmitTask();
                }
            );
        }

        private void SubmitTask()
        {
            // All current attachments as repository objects. They are used for new tasks'
            // attachments and for access rights.
            List<IObject> newAttachmnets = _getAttachmentsManager().Attachments.Select(a => a.StorageItem).ToList();
            List<IAttachment> attachments = _getAttachmentsManager().Attachments.Where(a => a.IsOutdated && a.IsActualizeNeeded).ToList();
            IEnumerable<Guid> relationsIds = _repository.GetObject(_workFlow.Id).Relations.Where(r => r.Type == RelationType.TaskAttachments).Select(r => r.TargetId);
            // Attachments already linked to the workflow. Only these receive additional signature
            // requests below.
            List<IObject> editAttachments = (from x in newAttachmnets where relationsIds.Contains(x.Id) select x).ToList();
            // Stage ids as stored on the workflow object passed in; view stages not among them get
            // no edits here.
            List<Guid> stages = _workFlow.Children.Select(x => x.ObjectId).ToList();


            foreach (StageViewModel stage in _stages())
            {
                if (stages.Contains(stage.Id))
                {
                    if (_validator.IsStageUpdateValid(stage.Id, stage.Index))
                        //если изменился порядок отображения
                        _modifier.EditStage(stage.Id).SetStageOrder(stage.Index);

                    IObject obj = _repository.GetObject(stage.Id);
                    // Tasks already in this stage, used to decide per executor whether to edit an
                    // existing task or create one.
                    List<ITask> tasks = _repository.GetObjects(obj.Children.Select(x => x.ObjectId)).Select(x => x.ToTask()).ToList();
                    int[] auditors = _getAuditors().Select(a => a.ExecutorPositionId).ToArray();

                    foreach (ExecutorItem executorItem in stage.ExecutorItems)
                    {
                        ExecutorRoleItem executor = (ExecutorRoleItem) executorItem;
                        // An executor matches an existing task by position only; the first such
                        // task is edited.
                        ITask existExecutorTask = tasks.FirstOrDefault(t => t.GetExecutorPosition() == executor.ExecutorPositionId);

                        if (existExecutorTask != null)
                        {
                            // Outdated attachments needing actualization are removed, and then the
                            // whole current attachment set is assigned.
                            _modifier
                                .Edit(existExecutorTask.Source.Id)
                                .SetTitle(_getTitle())
                                .SetDescription(_getDescription())
                                .SetDeadline(executor.Deadline, executor.IsRelativeDeadline)
                                .RemoveInitiatorAttachments(attachments.Select(a => a.StorageItem.Id).ToArray())
                                .SetInitiatorAttachments(_getAttachmentsManager().Attachments.Select(a => a.StorageItem.Id).ToArray())
                                .SetAuditors(auditors)
                                .SetTags(_getTags().Select(t => t.Value));
                        }
                        else
                        {
                            // A new task starts InProgress in stage 1, or when no task of the stage
                            // is still Assigned. Otherwise it waits as Assigned. The
                            // State.InProgress passed to NewTask is overridden by SetState below.
                            State taskState = State.Assigned;
                            if (stage.Index == 1 || tasks.FirstOrDefault(t => t.State == State.Assigned) == null)
                                taskState = State.InProgress;

                            _modifier.NewTask(
                                stage.Id,
                                _workFlow.Id,
                                executor.ExecutorPositionId,
                                default (DateTime), true, State.InProgress)
                                .SetDeadline(executor.Deadline, executor.IsRelativeDeadline)
                                .SetValidationPhase(true)
                                .SetState(taskState)
                                .SetKind(TaskKind.Agreement)
                                .SetAuditors(auditors.ToArray())
                                .SetInitiatorAttachments(newAttachmnets.Select(a => a.Id))
                                .SetExecutorRole(executor.Role)
                                .SetSelectedRole(executor.SelectedRole)
                                .SetTags(_getTags().Select(t => t.Value));
                        }

                        // Executors and auditors get access to every current attachment. The
                        // auditor loop runs again for each existing stage.
                        GiveNewAgreementTaskCommand.ImproveAccessRights(_repository, newAttachmnets, executor.ExecutorPositionId);
                    }

                    foreach (int auditor in auditors)
                    {
                        GiveNewTaskCommand.ImproveAccessRights(_repository, newAttachmnets, auditor);
                    }

                    // Documents that are outdated, whether or not actualization is needed, are
                    // excluded from the additional requests.
                    List<IObject> updatedDocuments = _getAttachmentsManager().Attachments.Where(a => a.IsOutdated).Select(a => a.StorageItem).ToList();
                    AddAdditionalSignatureDefinitions(editAttachments.Except(updatedDocuments), stage.ExecutorItems);
                }
            }

            // This Apply happens after any AddAdditionalSignatureDefinitions call has already
            // applied its own separate modifier.
            _modifier.Apply();
            _closeView();
        }

        /// <summary>
        /// Adds one additional request per editable executor and document, on the document's
        /// XPS-like files. Example: two editable executors and three documents give six requests.
        /// The separate modifier is applied only if at least one request was added. The documents
        /// argument is a deferred Except, re-evaluated for each executor.
        /// </summary>
        private void AddAdditionalSignatureDefinitions(IEnumerable<IObject> editAttachments, IEnumerable<ExecutorItem> executors)
        {
            bool changed = false;

            var modifier = _repository.NewModifier();
            foreach (ExecutorRoleItem executor in executors.Where(e => !e.IsReadonly))
            {
                foreach (IObject obj in editAttachments)
                {
                    changed = true;
                    modifier.EditObject(obj.Id)
                        .AddSignatureRequest(p => FileExtensionHelper.IsXpsAlike(p.Name),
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

            if (changed)
            {
                modifier.Apply();
            }
        }

        /// <summary>
        /// A missing attribute means false. A present value is converted with Convert.ToBoolean.
        /// </summary>
        private static bool GetIsCheckedSignedMeAs(ITask task)
        {
            if (task.Attributes.TryGetValue("IsCheckedSignMeAs B5DC6759-C0F2-485C-9707-C261FE2977E3", out DValue value))
            {
                return Convert.ToBoolean(value.Value);
            }

            return false;
        }

        /// <summary>
        /// Yields null when the attribute is absent.
        /// </summary>
        private string GetSelectedRole(ITask task)
        {
            task.Attributes.TryGetValue("SelectedRole 8F3A3A68-1C0E-4BA1-9BF2-79F8830ECAC7", out DValue value);
            return value?.StrValue;
        }

        /// <summary>
        /// The returned task completes when the multi-select manager calls back, which lets the
        /// background runner wait for each document in turn.
        /// </summary>
        private Task AddSignatureRequest(IAttachment document, IEnumerable<PositionSigner> agreementPositions, int positionId)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            _dialogService.OnUiThread(() => _progressViewModel.InfoMessage = document.Title);

            // Signing on the user's behalf needs both the saved flag and a chosen certificate. The
            // current position with the saved role is added to the signers and used as the signing
            // party.
            if (_isCheckedSignMeAs && _certificate != null)
            {
                var sendingFile = new PositionSigner(positionId, _selectedRole);
                _getMultiSelectManager().AddSignatureRequestsAndSignAsync(
                    new[] { new DocumentObject(document.StorageItem, true) },
                    agreementPositions.Union(new[] { new PositionSigner(positionId, _selectedRole) }),
                    sendingFile,
                    _certificate,
                    () => tcs.SetResult(true));
            }
            else
            {
                _getMultiSelectManager().AddSignatureRequestsAsync(
                new[] { new DocumentObject(document.StorageItem, true) },
                agreementPositions,
                () => tcs.SetResult(true));
            }

            // Progress is counted once the request has been started, not when its callback fires.
            _dialogService.OnUiThreadAsync(() =>
            {
                _progressViewModel.IncrementProgress();
            });

            return tcs.Task;
        }

        /// <summary>
        /// Uses the first task of the first stage as shown in the view, looked up in the
        /// repository. Without a stage or task the signing fields are left as they were.
        /// </summary>
        private void PrepareCertificate()
        {
            var firstStage = _stages().FirstOrDefault();
            if (firstStage != null)
            {
                var firstStageObject = _repository.GetObject(firstStage.Id);
                var taskObject = _repository.GetObjects(firstStageObject.Children.Select(x => x.ObjectId)).FirstOrDefault();
                if (taskObject != null)
                {
                    var task = taskObject.ToTask();
                    _isCheckedSignMeAs = GetIsCheckedSignedMeAs(task);
                    _selectedRole = GetSelectedRole(task);
                    if(_isCheckedSignMeAs)
                    {
                        _certificate = SelectCertificate();
                    }
                }
            }
            
        }

        private void ValidateDocument(IAttachment document, IValidationCompleteToken documentValidationToken)
        {
            bool isTaskCanceled = false;

            // Cancellation is read on the UI thread, where the progress view model is updated.
            _dialogService.OnUiThread(() => isTaskCanceled = _progressViewModel != null && _progressViewModel.IsCanceled);

            if (isTaskCanceled)
            {
                documentValidationToken.RaiseValidationCompleted(TaskValidationAction.AbortTask);
                return;
            }

            // A document counts as signed if it has a digital-signature file or any file carrying
            // signatures. The user then chooses whether to add a new request or skip the document.
            bool hasSignatures = document.StorageItem.ActualFileSnapshot.Files.Any(f => FileExtensionHelper.IsDigitalSignatureFile(f.Name) || f.Signatures.Any());
            if (hasSignatures)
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

                var taskDialogViewModel = new TasksNext.Agreement.AgreementTaskDialogViewModel(document.Title, documentValidationToken, titlesInfo);
                // The dialog gets the validation token and completes it with the user's choice, so
                // no result is raised here.
                _dialogService.OnUiThreadAsync(() => _dialogService.ShowDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions));
            }
            else
            {
                documentValidationToken.RaiseValidationCompleted(TaskValidationAction.Accept);
            }
        }

        /// <summary>
        /// Any state other than Offline reloads the folder, including repeated reconnects.
        /// </summary>
        private void ConnectionStateChanged(object sender, global::Welletec.Pilot.Common.Connection.ConnectionStateEventArgs e)
        {
            if (e.State != Core.ConnectionState.Offline)
            {
                LoadWorkflowCurrentFolder();
            }
        }

        private void LoadWorkflowCurrentFolder()
        {
            // Clearing first marks the folder as not yet known while the load runs.
            _wfFolderId = null;
            var loader = new TaskWorkflowFolderLoader(_context.GetRepository(), _connectionListener, _dialogService.UiThreadDispatcher);
            loader.Load(obj => _wfFolderId = obj.Id, () => _wfFolderId = Guid.Empty);
        }
    }
}
