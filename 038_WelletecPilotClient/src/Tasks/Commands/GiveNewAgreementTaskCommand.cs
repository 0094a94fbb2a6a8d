using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.Client.Controls.TagsManager;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.Tasks.Dialogs;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Auditors;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.StageViewModels;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages.ExecutorItems;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Notifications;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Dialogs.ActionDialogs;
using Welletec.Pilot.VisualElements.Tools.Commands;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.Tasks.Commands
{
    internal class GiveNewAgreementTaskCommand : SimpleCommand
    {
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;
        private readonly IConnectionListener _connectionListener;
        private readonly Func<bool> _getIsReadOnly;
        private readonly Func<string> _getTitle;
        private readonly Func<string> _getDescription;
        private readonly Func<IAttachmentsManager> _getAttachmentsManager;
        private readonly Func<ICollection<StageViewModel>> _stages;
        private readonly Func<IEnumerable<AuditorExecutorItem>> _getAuditors;
        private readonly Action _closeView;
        private readonly Func<IMultiSelectManager> _getMultiSelectManager;
        private readonly Func<bool> _getIsCheckedSignMeAs;
        private readonly Func<string> _getSelectedRole;
        private readonly Func<ITagsManager> _getTagsManager;
        private readonly IObjectSecurity _objectSecurity;
        private Guid? _wfFolderId;
        private ProgressViewModel _progressViewModel;

        private IProjectionsRepository _repository;

        public GiveNewAgreementTaskCommand(IDialogService dialogService, IContextWrapper context, Func<bool> getIsReadOnly, Func<string> getTitle, Func<string> getDescription, Func<IAttachmentsManager> getAttachmentsManager, Func<ICollection<StageViewModel>> stages, Func<IEnumerable<AuditorExecutorItem>> getAuditors, Action closeView,
            Func<IMultiSelectManager> getMultiSelectManager,
            Func<bool> getIsCheckedSignMeAs,
            Func<string> getSelectedRole,
            Func<ITagsManager> getTagsManager,
            IObjectSecurity objectSecurity)
        {
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (context == null) throw new ArgumentNullException("context");
            if (getAttachmentsManager == null) throw new ArgumentNullException("getAttachmentsManager");
            if (stages == null) throw new ArgumentNullException("stages");
            if (getAuditors == null) throw new ArgumentNullException("getAuditors");
            if (getMultiSelectManager == null) throw new ArgumentNullException("getMultiSelectManager");
            if (getTagsManager == null) throw new ArgumentNullException("getTagsManager");

            _dialogService = dialogService;
            _context = context;
            _repository = _context.GetRepository();
            _connectionListener = _context.GetConnectionListener(_dialogService.UiThreadDispatcher);
            // The subscription keeps this command alive as long as the listener lives.
            _connectionListener.ConnectionStateChanged += ConnectionStateChanged;
            _getIsReadOnly = getIsReadOnly;
            _getTitle = getTitle;
            _getDescription = getDescription;
            _getAttachmentsManager = getAttachmentsManager;
            _stages = stages;
            _getAuditors = getAuditors;
            _closeView = closeView;
            _getMultiSelectManager = getMultiSelectManager;
            _getIsCheckedSignMeAs = getIsCheckedSignMeAs;
            _getSelectedRole = getSelectedRole;
            _getTagsManager = getTagsManager;
            _objectSecurity = objectSecurity;
            LoadWorkflowCurrentFolder();
        }

        public GiveNewAgreementTaskCommand(NewAgreementWorkflowViewModel model, IDialogService dialogService,
                                           IContextWrapper context, IMultiSelectManager multiSelectManager) :
            this(dialogService, context,
                () => model.IsReadonly,
                () => model.TaskTitle,
                () => model.TaskDescription,
                () => model.AttachmentsManager,
                () => model.Stages,
                () => model.AuditorsViewModel.ExecutorItems,
                () => model.CloseView(true),
                () => multiSelectManager,
                () => model.IsCheckedSignMeAs,
                () => model.SelectedRole,
                () => model.TagsManager,
                ObjectSecurity.Instance)
        {
        }

        private bool _isWorking;
        /// <summary>
        /// The setter raises CanExecuteChanged, so the command is disabled while a run is in
        /// progress.
        /// </summary>
        public bool IsWorking { get { return _isWorking; } private set { _isWorking = value; RaiseCanExecuteChanged(); } }

        public override void Execute()
        {
            // IsWorking is set before the certificate check. That is why the early return below
            // has to reset it.
            IsWorking = true;

            if (_getIsCheckedSignMeAs() && !IsSigningCertificateAvaliable())
            {
                var message = new NoSigningCertificateDialog();
                _dialogService.ShowError(Welletec.Pilot.XpsRender.LocalizationResources.NoSigningCertificateAvaliable, Welletec.Pilot.VisualElements.LocalizationResources.SigningExceptionContext, message);
                IsWorking = false;
                return;
            }

            // Every executor item is cast to ExecutorRoleItem, so a stage holding any other item
            // type throws here. Each executor becomes one signing unit with its position and role.
            var positions = _stages().SelectMany(stage => stage.ExecutorItems.Cast<ExecutorRoleItem>()).Select(x => new SigningOrganisationUnit(x.ExecutorPositionId, x.Role)).ToList();

            // This only starts background work and returns at once. The workflow is created later,
            // in OnAddingRequestsTaskCompleted, and only if adding signature requests was not
            // cancelled. The auditor access below is granted right away, whatever that work's
            // outcome.
            AddSignaturesRequestAsync(positions);
            var repository = _context.GetRepository();
            var attachments = _getAttachmentsManager().Attachments.Select(a => a.StorageItem).ToList();
            var auditors = _getAuditors().Select(a => a.ExecutorPositionId).ToArray();
            foreach (var auditor in auditors)
            {
                GiveNewTaskCommand.ImproveAccessRights(repository, attachments, auditor);
            }
        }

        private void SubmitTask()
        {
            var modifier = _context.GetRepository().NewTaskModifier();
            var attachments = _getAttachmentsManager().Attachments.Select(a => a.StorageItem).ToList();
            // While the workflow folder is still loading, or if loading failed, the workflow is
            // created with Guid.Empty as its folder.
            var wfFolder = _wfFolderId ?? Guid.Empty;
            var wf = modifier.NewWorkflow(wfFolder, _getTitle(), _getDescription(), attachments.Select(a => a.Id));
            var tags = _getTagsManager().SortedTags.Select(t => t.Value).ToList();
            foreach (var stage in _stages())
            {
                var wfStage = modifier.NewStage(stage.Id, wf.Id, stage.Index);
                foreach (ExecutorRoleItem executor in stage.ExecutorItems)
                {
                    // A missing deadline becomes DateTime.MaxValue. Set deadlines are stored in
                    // UTC.
                    var deadline = !executor.Deadline.HasValue ? DateTime.MaxValue : executor.Deadline.Value.ToUniversalTime();
                    var auditorsIds = _getAuditors().Select(a => a.ExecutorPositionId);
                    // Only tasks of the stage with Index 1 start active. Tasks of later stages
                    // wait on hold.
                    var state = stage.Index == 1 ? State.Active : State.Hold;
                    var task = modifier.NewTask(wfStage.Id, wf.Id, executor.ExecutorPositionId)
                                       .SetDeadline(deadline, executor.IsRelativeDeadline)
                                       .SetValidationPhase(true)
                                       .SetState(state)
                                       .SetKind(TaskKind.Agreement)
                                       .SetAuditors(auditorsIds.ToArray())
                                       .SetExecutorRole(executor.Role)
                                       .SetIsCheckedSignMeAs(_getIsCheckedSignMeAs())
                                       .SetSelectedRole(_getSelectedRole())
                                       .SetTags(tags);
                    ImproveAccessRights(_context.GetRepository(), attachments, executor.ExecutorPositionId);
                }
            }
            modifier.Apply();
            _closeView();
        }

        internal static void ImproveAccessRights(IProjectionsRepository repository, IEnumerable<IObject> attachments, int position)
        {
            var accessor = ObjectSecurity.Instance;
            var units = repository.GetOrganisationUnits().ToDictionary(x => x.Key, x => x.Value.DOrganisationUnit());
            DOrganisationUnit ou = null;
            // A unit that is not a position, such as a department, cannot hold rights itself.
            // Rights go to its bosses instead, recursively.
            if (units.TryGetValue(position, out ou) && !ou.IsPosition)
            {
                var executors = TaskHelper.GetBosses(ou, units);
                foreach (var executor in executors)
                {
                    ImproveAccessRights(repository, attachments, executor.Id);
                }
            }
            else
            {
                foreach (var attachment in attachments)
                {
                    var access = accessor.GetAccessByPosition(attachment.Source.DObject(), position, units);
                    // Positions that already have Agreement access are skipped, so no modifier is
                    // applied for them. The new level keeps the existing rights and adds Agreement
                    // to them.
                    if (access.HasFlag(AccessLevel.Agreement))
                        continue;
                    var m = repository.NewModifier();
                    m.EditObject(attachment.Source).ImproveAccessRights(position, access | AccessLevel.Agreement);
                    m.Apply();
                }
            }
        }

        public override bool CanExecute()
        {
            // Either a title or a description is enough, but every stage needs at least one
            // executor.
            var modelIsValid = !IsWorking && !_getIsReadOnly() &&
                   (!string.IsNullOrEmpty(_getDescription()) || !string.IsNullOrEmpty(_getTitle())) &&
                   _stages().All(stage => stage.ExecutorItems.Count() != 0);
            // A workflow without attachments can never be started. Every attachment must also
            // allow Edit and Agreement access for the current user.
            if (_getAttachmentsManager().Attachments.Count == 0)
                return false;
            bool attachIsValid = AttachDocumentHelper.CanAttachDocuments(_getAttachmentsManager().Attachments.Select(o => o.StorageItem), _context.GetRepository(), _objectSecurity, AccessLevel.Edit | AccessLevel.Agreement).Item1;
            return modelIsValid && attachIsValid;
        }

        private void AddSignaturesRequestAsync(IEnumerable<SigningOrganisationUnit> agreementPositions)
        {
            var positionId = _context.GetRepository().CurrentPerson().MainPosition;
            Task.Factory.StartNew(() =>
            {
                X509Certificate2 certificate = null;
                if (_getIsCheckedSignMeAs())
                {
                    certificate = SelectCertificate();
                }

                // When signing is requested but no certificate was chosen (the picker was closed
                // or it threw), no progress dialog is shown and nothing is submitted. Completing
                // with true marks the run as cancelled, which only resets IsWorking.
                if (!_getIsCheckedSignMeAs() || certificate != null)
                {
                    _progressViewModel = new ProgressViewModel(_getAttachmentsManager().Attachments.Count);
                    _dialogService.OnUiThreadAsync(() =>
                    {
                        _dialogService.ShowDialog(_progressViewModel, DialogOptions.FixedSizeDialogOptions);
                    });

                    AddSignatureRequestsTask
                        .StartNew(_getAttachmentsManager().Attachments, (document, documentValidationToken) => ValidateDocument(document, documentValidationToken), (document, parameter) => AddSignatureRequest(document, agreementPositions, positionId, certificate, parameter), OnAddingRequestsTaskCompleted);

                }
                else
                {
                    OnAddingRequestsTaskCompleted(true);
                }
            });
        }

        protected virtual bool IsSigningCertificateAvaliable()
        {
            var certificateLoader = new Welletec.Pilot.XpsRender.Signatures.CertificateLoader();
            return certificateLoader.IsAnyCertificateAvaliable();
        }

        /// <summary>
        /// Runs on a background thread and blocks it until the picker on the UI thread returns.
        /// Calling it from the UI thread would block while waiting on work queued to that same
        /// thread.
        /// </summary>
        protected virtual X509Certificate2 SelectCertificate()
        {
            X509Certificate2 selectedCertificate = null;
            var handle = new System.Threading.AutoResetEvent(false);
            _dialogService.OnUiThread(() =>
            {
                // Any picker failure is swallowed so that the wait below is always released. The
                // caller then gets null, as if no certificate was chosen.
                try
                {
                    selectedCertificate = new Welletec.Pilot.XpsRender.Signatures.CertificateLoader().SelectCertificate();
                }
                catch (Exception)
                {
                }
                handle.Set();
            });
            handle.WaitOne();
            return selectedCertificate;
        }

        private Task AddSignatureRequest(IAttachment document, IEnumerable<SigningOrganisationUnit> agreementPositions, int positionId, X509Certificate2 certificate, object createNew)
        {
            var tcs = new TaskCompletionSource<bool>();

            _dialogService.OnUiThread(() =>
            {
                _progressViewModel.InfoMessage = document.Title;
            });

            var addDefinitionForOldSignatures = false;
            // The token parameter is true when the user chose to create new signature requests in
            // the conflict dialog. False means signature definitions are appended to the ones
            // already present. Any non-bool value leaves the new-request path.
            if (createNew is bool)
                addDefinitionForOldSignatures = !(bool)createNew;

            if (addDefinitionForOldSignatures)
            {
                AddAdditionalSignatureDefinitions(document.StorageItem, agreementPositions, tcs);
                // The additional definitions are applied synchronously, so the task is completed
                // at once instead of from a callback.
                tcs.SetResult(true);
                
                _dialogService.OnUiThreadAsync(() =>
                {
                    _progressViewModel.IncrementProgress();
                });

                return tcs.Task;
            }

            if (!_getIsCheckedSignMeAs())
            {
                _getMultiSelectManager().AddSignatureRequestsAsync(
                    new[] { new CacheObject(document.StorageItem, true) }, agreementPositions, () => { tcs.SetResult(true); });
            }
            else
            {
                var role = _getSelectedRole();
                var executor = new SigningOrganisationUnit(positionId, role);
                _getMultiSelectManager().AddSignatureRequestsAndSignAsync(
                    new[] { new CacheObject(document.StorageItem, true) }, agreementPositions.Union(new[] { new SigningOrganisationUnit(positionId, role) }), executor, certificate, () => { tcs.SetResult(true); });
            }
            _dialogService.OnUiThreadAsync(() =>
            {
                _progressViewModel.IncrementProgress();
            });

            return tcs.Task;
        }

        private void AddAdditionalSignatureDefinitions(IObject attachment, IEnumerable<SigningOrganisationUnit> agreementPositions, TaskCompletionSource<bool> tcs)
        {
            var changed = false;
            var modifier = _repository.NewModifier();
            foreach (var executor in agreementPositions)
            {
                {
                    changed = true;
                    var organisationUnit = _repository.GetOrganisationUnit(executor.PositionId);
                    var person = _repository.GetPersonOnOrganisationUnit(executor.PositionId);
                    var requestedSigner = OrganisationUtils.GetTitle(organisationUnit, person);
                    var databaseId = _context.GetRepository().GetDatabaseId();

                    modifier.EditObject(attachment.Id).MakeChange(o =>
                    {
                        // Only the first XPS-like file of the current snapshot gets the additional
                        // signature definitions. With no such file the edit adds nothing, but the
                        // modifier is still applied.
                        o.ActualFileSnapshot.Files.FirstOrDefault(p => FileExtensionHelper.IsXpsAlike(p.Name))
                            ?.Signatures.Add(new DSignature
                            {
                                Id = SignatureUtils.NewSpotId(),
                                DatabaseId = databaseId,
                                PositionId = executor.PositionId,
                                Role = executor.Role,
                                RequestedSigner = requestedSigner,
                                IsAdditional = true
                            });
                    });
                }
            }
            if (changed)
                modifier.Apply();
        }

        private void ValidateDocument(IAttachment document, IValidationCompleteToken documentValidationToken)
        {
            var isTaskCanceled = false;
            _dialogService.OnUiThread(() =>
            {
                // The cancel flag is read on the UI thread, where the progress view model is
                // updated. Each document checks it before validation, so cancelling aborts the
                // remaining documents.
                isTaskCanceled = _progressViewModel != null && _progressViewModel.IsCanceled;
            });
            if (isTaskCanceled)
            {
                documentValidationToken.RaiseValidationCompleted(TaskValidationAction.AbortTask);
                return;
            }

            var containsSignatures =
                document.StorageItem.ActualFileSnapshot.Files.Any(
                    f => FileExtensionHelper.IsDigitalSignatureFile(f.Name) || f.Signatures.Any());
            // A document that already carries signatures or a signature file needs a user
            // decision. The conflict dialog completes the token later, so validation does not
            // finish here.
            if (containsSignatures)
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

                var conflictDialog = new AgreementTaskDialogViewModel(
                    document.Title,
                    documentValidationToken,
                    titlesInfo);
                _dialogService.OnUiThreadAsync(() =>
                {
                    _dialogService.ShowDialog(conflictDialog, DialogOptions.FixedSizeDialogOptions);
                });
            }
            else
            {
                documentValidationToken.RaiseValidationCompleted(TaskValidationAction.Accept);
            }
        }

        private void OnAddingRequestsTaskCompleted(bool isCanceled)
        {
            var successfull = !isCanceled;
            _dialogService.OnUiThreadAsync(() =>
            {
                // The progress view may never have been created when the run ends without a
                // certificate, hence the null check.
                _progressViewModel?.CloseView(successfull);

                if (successfull)
                {
                    // The workflow is built on the UI thread, after every document has been
                    // handled.
                    SubmitTask();
                }

                IsWorking = false;
            });
        }

        private void ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // The folder is reloaded after each reconnect, because loading it depends on the
            // connection.
            if (e.State != ConnectionState.Offline)
                LoadWorkflowCurrentFolder();
        }

        private void LoadWorkflowCurrentFolder()
        {
            // The folder id is reset first, so an id from an earlier load is never used while the
            // new load is pending.
            _wfFolderId = null;
            var loader = new TaskWorkflowFolderLoader(_context.GetRepository(), _connectionListener, _dialogService.UiThreadDispatcher);
            loader.Load(obj => { _wfFolderId = obj.Id; }, () => { _wfFolderId = Guid.Empty; });
        }
    }
}
