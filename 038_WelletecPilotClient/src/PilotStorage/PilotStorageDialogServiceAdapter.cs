/*
 * Lets storage code show the client's dialogs, balloons and clipboard actions through a single
 * interface, passing each call to the injected dialog service. Most methods build or look up what
 * the window needs and then show it through OnUiThreadAsync, so callers on any thread can use
 * them. Warning dialogs receive an IValidationCompleteToken, which passes the user's choice back
 * to the caller, and the file paths they display are converted to absolute paths against the
 * storage. History and sharing-settings requests bring an already open window for the same objects
 * to the front instead of opening a second one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Dialogs.ActionDialogs;
using Welletec.Pilot.Client.Dialogs.BusyFileDialog;
using Welletec.Pilot.Client.Dialogs.ChatForObject;
using Welletec.Pilot.Client.Dialogs.OpenFilesPanel;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Dialogs.VersionSelector;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.DialogService;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using TemplateFolder = Welletec.Pilot.ProjectionsRepository.TemplateFolder;

namespace Welletec.Pilot.Client.PilotStorage
{
    /// <summary>
    /// Holds no state of its own beyond the four collaborators given to the constructor; all
    /// windows and their lifetimes belong to the dialog service.
    /// </summary>
    public class PilotStorageDialogServiceAdapter : IPilotStorageDialogService
    {
        /// <summary>
        /// Shows every window, marshals work to the UI thread and reports whether a matching window
        /// is already open.
        /// </summary>
        private readonly IDialogService _dialogService;
        private readonly IViewModelContext _viewModelContext;
        /// <summary>
        /// Supplies the repository and the file-load operation factory, fetched again on each call
        /// rather than cached.
        /// </summary>
        private readonly IContextWrapper _contextWrapper;
        /// <summary>
        /// Storage used to turn storage-relative paths and project items into absolute paths on the
        /// virtual drive.
        /// </summary>
        private readonly IPilotStorage _storage;

        public PilotStorageDialogServiceAdapter(IDialogService dialogService, IViewModelContext viewModelContext, IContextWrapper contextWrapper, IPilotStorage storage)
        {
            _dialogService = dialogService;
            _viewModelContext = viewModelContext;
            _contextWrapper = contextWrapper;
            _storage = storage;
        }

        public void OpenFolderInExplorer(string pathToOpen)
        {
            _dialogService.OpenFolderInExplorer(pathToOpen);
        }

        public void ShowAndSelectProjectFile(string pathToOpen)
        {
            _dialogService.ShowAndSelectProjectFile(pathToOpen);
        }

        /// <summary>
        /// The storage-side icon kind is converted to the tray library's icon enum before the call;
        /// an unmapped kind throws at this point, on the caller's thread.
        /// </summary>
        public void ShowBaloon(string title, string message, BalloonIconKind icon)
        {
            _dialogService.ShowBaloon(title, message, MapBaloonIcon(icon));
        }

        public void ShowSharingSettingsDialog(IEnumerable<Guid> ids)
        {
            // The whole body runs on the UI thread, so the duplicate check and the new window
            // cannot race with another request.
            _dialogService.OnUiThreadAsync(() =>
            {
                // SequenceEqual compares in order, so the same objects passed in a different order
                // do not match and open a second window.
                if (_dialogService.ActivateIfExists(w => w.DataContext is SharingSettingsViewModel vm && vm.SelectedObjects.Select(x => x.Id).SequenceEqual(ids)))
                {
                    return;
                }
                // The ids are enumerated again here, after the window search, so the caller's
                // sequence must give the same result each time it is enumerated.
                var objects = _contextWrapper.GetRepository().GetObjects(ids).ToList();
                SharingSettingsViewModel.ShowSharingSettingsDialog(_viewModelContext, objects, true, DialogOptions.DefaultDialogOptions);
            });
        }

        public void ShowPropertiesDialog(IEnumerable<Guid> ids)
        {
            // Only the first id is used. An empty sequence yields Guid.Empty from FirstOrDefault,
            // so it returns without showing anything, and so does a sequence whose first id is
            // Guid.Empty.
            var firstId = ids.FirstOrDefault();
            if (firstId == Guid.Empty)
            {
                return;
            }
            _dialogService.OnUiThreadAsync(() =>
            {
                var obj = _contextWrapper.GetRepository().GetObject(firstId);
                _dialogService.ShowObjectPropertiesDialog(obj, false);
            });
        }

        public void ShowChatDialog(IEnumerable<Guid> ids)
        {
            // Same rule as the properties dialog: only the first id counts, and an empty sequence
            // ends the call early.
            var firstId = ids.FirstOrDefault();
            if (firstId == Guid.Empty)
            {
                return;
            }
            _dialogService.OnUiThreadAsync(() =>
            {
                var obj = _contextWrapper.GetRepository().GetObject(firstId);
                var vm = new StorageObjectChatsViewModel(obj.Source, _viewModelContext);
                // The close callback disposes the chat view model, tying its lifetime to the
                // window.
                _dialogService.ShowStandaloneDialog(vm, DialogOptions.PureWindowDialogOptions, () =>
                {
                    vm.Dispose();
                });
            });
        }

        public void ShowHistoryDialog(ProjectFile projectFile, EventHandler<VersionSaveAsEventArgs> onFileSaveAsSelected, EventHandler<VersionSelectedEventArgs> onFileVersionSelected)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                // One history window per storage object: if a window for the same object id is
                // open it is activated, and the handlers passed in this call are not attached to
                // it.
                if (_dialogService.ActivateIfExists(w => w.DataContext is VersionSelectorViewModel existing && existing.ObjectId == projectFile.StorageItem.Id))
                {
                    return;
                }

                var vm = new VersionSelectorViewModel(_contextWrapper.GetRepository(), _contextWrapper.GetFileLoadOperationFactory(),
                    projectFile, _dialogService, _storage);
                // Handlers are attached before the window is shown, so no selection made in the
                // dialog is missed.
                vm.VersionSaveAsSelected += onFileSaveAsSelected;
                vm.VersionSelected += onFileVersionSelected;
                _dialogService.ShowStandaloneDialog(vm, DialogOptions.FixedSizeDialogOptions);
            });
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> fileNames)
        {
            // Attach requests are queued at Background dispatcher priority, so they run after
            // pending UI work of higher priority.
            _dialogService.OnUiThreadAsync(() =>
            {
                // Paths are made absolute against the storage. A null fileNames yields a null
                // list, which is passed on unchanged.
                var storagePaths = fileNames?.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                ObjectsViewModel.AttachToTemplate(_viewModelContext, template.Value, null, storagePaths?.ToList());
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public void AttachToSimpleTask(INType type, IEnumerable<string> paths)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                // Unlike the template path, paths are not checked for null here or in the next two
                // methods, so a null sequence throws on the UI thread.
                var vm = new CreateNextTaskDialogViewModel(type, null, _viewModelContext, null);
                var storagePaths = paths.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                vm.AttachmentsManager.AddFileAttachments(storagePaths);
                _dialogService.ShowStandaloneDialog(vm, DialogOptions.PureWindowDialogOptions);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public void AttachToTask(DataClasses.TaskKind kind, IEnumerable<string> paths)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                // The older task editor: a review task has its own, any other kind the regular one.
                Tasks.Dialogs.WorkflowEditView.WorkflowViewModelBase vm = kind == DataClasses.TaskKind.Review
                    ? new Tasks.Dialogs.WorkflowEditView.NewReviewWorkflowViewModel(_viewModelContext)
                    : new Tasks.Dialogs.WorkflowEditView.NewWorkflowViewModel(_viewModelContext);
                // Each path is made absolute before it is added as a file attachment, so the task
                // editor receives full paths on the virtual drive.
                var storagePaths = paths.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                vm.AttachmentsManager.AddFileAttachments(storagePaths);
                _dialogService.ShowStandaloneDialog(vm, DialogOptions.PureWindowDialogOptions);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public void AttachToWorkflow(INType type, IEnumerable<string> paths)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                var vm = new WorkflowDialogViewModel(type, null, _viewModelContext, null);
                var storagePaths = paths.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                vm.SetAttachments(storagePaths);
                _dialogService.ShowStandaloneDialog(vm, DialogOptions.PureWindowDialogOptions);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames)
        {
            // A null folder opens the template manager without an initial folder; otherwise the
            // folder's name and id are copied into the task-side folder type.
            _dialogService.OnUiThreadAsync(() =>
            {
                var viewModel = new TaskTemplatesManagementViewModel(_viewModelContext, folder != null ? new TasksNext.TemplateFolder(folder.Name, folder.Id) : null);
                _viewModelContext.DialogService.ShowStandaloneDialog(viewModel, DialogOptions.DefaultDialogOptions, () =>
                {
                    // This runs once the template window closes. Nothing is attached unless the
                    // dialog closed with a true result and a template is selected.
                    var selectedTemplate = viewModel.SelectedTemplate;
                    if (viewModel.CloseResult != true || selectedTemplate == null)
                    {
                        return;
                    }

                    // The chosen template's serialized value is read from a fixed attribute key on
                    // its storage item and deserialized into the template used for attaching.
                    var template = TaskTemplateSerializer.Deserialize((string)selectedTemplate.StorageItem.Attributes["Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054"]);
                    var storagePaths = filenames?.Select(f => PathConverter.GetAbsolutePath(f, _storage)).ToList();
                    ObjectsViewModel.AttachToTemplate(_viewModelContext, template, null, storagePaths?.ToList());
                });
            });

        }

        public void ShowUnlockFileDialog(IObject fileObj, string filename, IValidationCompleteToken validationCompleteToken)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                // Builds a "file is locked" prompt from the object's lock state: who locked it,
                // when, and the file title.
                var repository = _contextWrapper.GetRepository();
                var stateInfo = fileObj.StateInfo;
                var person = repository.GetPerson(stateInfo.PersonId);
                var subTitleFormat = Resources.UnlockFileWarningSubtitleFormat;
                var personName = person.ActualName();
                // The lock time is shown in local time with the "g" format, short date plus short
                // time in the current culture.
                var lockTime = stateInfo.Date.ToLocalTime().ToString("g");
                // The format receives the person's name as {0}, the lock time as {1} and the
                // object title as {2}.
                var subTitle = string.Format(subTitleFormat, personName, lockTime, fileObj.Title);
                var titles = new TaskDialogTitlesInfo
                {
                    Title = Resources.UnlockFileContinueTitle,
                    SubTitle = subTitle,
                    ContinueTitle = Resources.UnlockFileContinueTitle,
                    ContinueSubtitle = Resources.UnlockFileContinueSubtitle,
                    SkipTitle = Resources.SkipTitle
                };
                // The token is handed to the dialog, which uses it to report whether the user
                // chose to continue or skip.
                var viewModel = new TaskDialogViewModel(filename, validationCompleteToken, titles);
                _dialogService.ShowStandaloneDialog(viewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        public void CopyLinkToClipboard(IEnumerable<IObject> filesObjects)
        {
            // The custom clipboard format name is the controller type's full name with "_Copy"
            // appended, so code that pastes can recognise links copied here.
            var customFormat = typeof(ProjectItemsController).FullName + "_Copy";
            // The clipboard data object is built on the calling thread; only the clipboard write
            // moves to the UI thread.
            var data = ClipboardCopyObjectLink.CopyObjectsToClipboard(filesObjects, customFormat, _viewModelContext.Context);
            // Invoke is synchronous, unlike the OnUiThreadAsync calls elsewhere, so the data is on
            // the clipboard when this method returns.
            _dialogService.UiThreadDispatcher.Invoke(() =>
            {
                ClipboardHandler.SetDataObject(data);
            });
        }

        public void ShowMountedObjectOpenFilesPanel(IOpenedFilesMonitor openedFilesMonitor, string objectName, IValidationCompleteToken validationCompleteToken, bool isUnmountBeforeObjectDelete)
        {
            // The view model is created on the calling thread; only showing it moves to the UI
            // thread.
            var openFilesPanelModel = new MountedObectOpenFilesPanelViewModel(openedFilesMonitor, objectName, validationCompleteToken);
            _dialogService.OnUiThreadAsync(() =>
            {
                // When unmounting before an object is deleted the panel is shown through
                // ShowDialog; otherwise it opens as a standalone window.
                if (isUnmountBeforeObjectDelete)
                {
                    _dialogService.ShowDialog(openFilesPanelModel, null);
                }
                else
                {
                    _dialogService.ShowStandaloneDialog(openFilesPanelModel, null);
                }
            });
        }

        public void ShowOpenFileWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            // The busy-file dialog shows the file's absolute path on the virtual drive and uses
            // the token to report the user's decision.
            var busyFileViewModel = new BusyFileDialogViewModel(PathConverter.GetProjectItemAbsolutePath(projectFile, _storage), validationCompleteToken);
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(busyFileViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        public void ShowOutdatedFileCommitWarning(ProjectFile projectFile, IValidationCompleteToken validationCompleteToken)
        {
            // Titles for the "replace the newer server version" prompt; only the subtitle depends
            // on the file, through its name.
            var titles = new TaskDialogTitlesInfo
            {
                Title = Resources.ReplaceOnServerWarningTitle,
                SubTitle = string.Format(Resources.ReplaceOnServerWarningSubtitleFormat, projectFile.Name),
                ContinueTitle = Resources.ReplaceOnServerContinueTitle,
                ContinueSubtitle = Resources.ReplaceOnServerContinueSubtitle,
                SkipTitle = Resources.SkipTitle,
                SkipSubtitle = Resources.ReplaceOnServerSkipSubtitle
            };
            // The dialog is keyed by the file's full path, and the token carries the continue or
            // skip answer back to the commit logic.
            var taskDialogViewModel = new TaskDialogViewModel(projectFile.FullPath, validationCompleteToken, titles);
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        public void ShowModifiedFileWarning(ProjectItem projectItem, IValidationCompleteToken validationCompleteToken)
        {
            var titles = new TaskDialogTitlesInfo
            {
                Title = Resources.DeleteLocalChangesWarningTitle,
                SubTitle = string.Format(Resources.DeleteLocalChangesWarningSubtitleFormat,
                    projectItem.IsDirectory ? Resources.Folder : Resources.File, projectItem.Name),
                ContinueTitle = Resources.DeleteLocalChangesContinueTitle,
                ContinueSubtitle = Resources.DeleteLocalChangesContinueSubtitle,
                SkipTitle = Resources.SkipTitle,
                SkipSubtitle = Resources.DeleteLocalChangesSkipSubtitle
            };
            var taskDialogViewModel = new TaskDialogViewModel(projectItem.FullPath, validationCompleteToken, titles);
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowStandaloneDialog(taskDialogViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        public void ShowUnunmountableObjectWarning(IReadOnlyCollection<ProjectItem> unmountableObjects,
            IReadOnlyCollection<ProjectItem> unmountableDueToCommonSettings)
        {
            object vm;
            // Items blocked by common settings take precedence: if there are any, only they are
            // listed and the state-blocked items are not shown.
            if (unmountableDueToCommonSettings.Any())
            {
                vm = new UnableToUnmountDueToCommonSettingsDialog(GetAbsolutePaths(unmountableDueToCommonSettings));
            }
            else
            {
                vm = new UnableToUnmountDueToStateDialog(GetAbsolutePaths(unmountableObjects));
            }

            // The view model is built on the calling thread; only showing it happens on the UI
            // thread.
            _dialogService.OnUiThreadAsync(() => { _dialogService.ShowStandaloneDialog(vm, DialogOptions.FixedSizeDialogOptions); });
        }

        public void ShowProjectsExplorer(IEnumerable<string> fileNames)
        {
            _dialogService.ShowProjectsExplorer(fileNames);
        }

        public void ShowRecycleBinDialog()
        {
            _dialogService.ShowRecycleBinDialog();
        }

        public void SetLastPipeCommand(string lastPipeCommand)
        {
            _dialogService.SetLastPipeCommand(lastPipeCommand);
        }

        public void CloseAllStandaloneWindows()
        {
            // Closing is marshalled to the UI thread because the windows belong to it.
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.CloseAllStandaloneWindows();
            });
        }

        private IReadOnlyCollection<string> GetAbsolutePaths(IEnumerable<ProjectItem> projectItems)
        {
            // The result is materialized with ToList, so the dialogs receive a fixed snapshot of
            // absolute paths.
            return projectItems.Select(x => PathConverter.GetProjectItemAbsolutePath(x, _storage)).ToList();
        }

        /// <summary>
        /// Сопостовление enum'а для адаптера
        /// </summary>
        private Hardcodet.Wpf.TaskbarNotification.BalloonIcon MapBaloonIcon(BalloonIconKind icon)
        {
            // The four kinds map one to one by name; any other value throws NotSupportedException
            // carrying the value's name.
            switch (icon)
            {
                case BalloonIconKind.None:
                    return Hardcodet.Wpf.TaskbarNotification.BalloonIcon.None;
                case BalloonIconKind.Info:
                    return Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info;
                case BalloonIconKind.Warning:
                    return Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning;
                case BalloonIconKind.Error:
                    return Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error;
                default:
                    throw new NotSupportedException(icon.ToString());
            }
        }
    }
}
