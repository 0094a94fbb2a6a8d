/*
 * Opens the client's dialogs and windows. Each Show method builds a view model, either directly or
 * through the injected view-model factory with Unity DependencyOverride arguments, then binds it
 * to a view and shows it modally, modelessly, or through helpers inherited from DialogServiceBase.
 * Windows that must exist only once are tracked in one of two ways: modal ones in the private
 * _dialogs list, which TryActivateExistingSingle searches, and modeless ones in the inherited
 * _standaloneWindows collection. Both are cleared from Closed handlers. Several methods move onto
 * the UI thread through OnUiThread or OnUiThreadAsync before they touch windows. The file and
 * folder pickers loop until the user cancels or picks a path on the storage's virtual drive, and
 * they remember the last folder in serialized settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.Client.SharingSettings.OrgStructure;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ExtensionsExplorer;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Dialogs.BatchPrint;
using Welletec.Pilot.Client.Dialogs.Messagebox;
using Welletec.Pilot.Client.Dialogs.ObjectsExplorer;
using Welletec.Pilot.Client.Dialogs.OptionsDialog;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.SignatureRequests;
using Welletec.Pilot.Client.Dialogs.RecycleBin;
using Welletec.Pilot.Client.Dialogs.ReferenceBook;
using Welletec.Pilot.Client.Dialogs.SaveDocumentDialog;
using Welletec.Pilot.Client.Dialogs.SaveFileDialog;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs;
using Welletec.Pilot.Client.TasksNext.TasksExplorer;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.UserProfile;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Controls.Dialogs;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.ThreeDStorage.ProjectsExplorer;
using Welletec.Pilot.UpdateManager.UpdateDialog;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ShellServer;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Dialogs.Messagebox;
using Welletec.Pilot.VisualElements.Tools;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Microsoft.Win32;
using System.Threading;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Unity.Resolution;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;
using NavigationTarget = Welletec.Pilot.ProjectionsRepository.NavigationTarget;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Balloon notifications required by IBalloonNotificationService are handed to a second
    /// injected service instead of being drawn here. The other interfaces are served by the Show
    /// methods below.
    /// </summary>
    internal class DialogService : DialogServiceBase, IDialogService, IOrganisationUnitDialogPicker, IBalloonNotificationService
    {
        /// <summary>
        /// ShowObjectPropertiesDialog compares obj.Type.Id against this value to send an object to
        /// the smart-folder editor. Any other id opens the generic object card.
        /// </summary>
        private const int SmartFolderTypeId = 1;

        private readonly IViewModelFactory _viewModelFactory;
        private readonly IApplicationSettingsProvider _settingsProvider;
        private readonly IBalloonNotificationService _balloonNotificationService;
        private readonly ILog _logger;
        /// <summary>
        /// Holds the modal dialogs registered by ShowAndStoreSingleDialog. Each window's Closed
        /// handler removes its entry, so a window is listed only while it is open, and only then
        /// can TryActivateExistingSingle find and reuse it.
        /// </summary>
        private readonly IList<Window> _dialogs;
        protected ITrayController _trayController;

        /// <summary>
        /// The dispatcher is used only by the base constructor. ObjectCardDialogService receives
        /// this instance, so object-card dialogs can call back into the same service.
        /// </summary>
        public DialogService(IContextThreadDispatcher dispatcher, IViewModelFactory viewModelFactory, 
            IApplicationSettingsProvider settingsProvider, IBalloonNotificationService balloonNotificationService) : 
            base(dispatcher)
        {
            _logger = LogManager.GetLogger(typeof(DialogService));
            _viewModelFactory = viewModelFactory;
            _settingsProvider = settingsProvider;
            _balloonNotificationService = balloonNotificationService;
            _dialogs = new List<Window>();
            ObjectCardDialogService = new ObjectCardDialogService(this);
        }


        /// <summary>
        /// InitAsync is called without awaiting anything, so the modal view opens at once, and the
        /// view model may still be filling in while it is visible. ShowDialog then blocks this call
        /// until the window closes.
        /// </summary>
        public void ShowSaveDocumentDialog(IReadOnlyList<IDocumentObject> documents, IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager)
        {
            var viewModel = new SaveDocumentDialogViewModel(documents, viewModelContext, multiSelectManager);
            viewModel.InitAsync();
            var view = new SaveDocumentDialogView {DataContext = viewModel};
            view.SetParentWindow(LayoutHelper.GetOwnerWindow());
            view.ShowDialog();
        }
        
        public IObjectCardDialogService ObjectCardDialogService { get; }

        /// <summary>
        /// Returns true only when FolderPicker.Show returned a non-null path, and false otherwise,
        /// so the nullable result never actually holds null. directory is null exactly when the
        /// result is false.
        /// </summary>
        public bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory)
        {
            var result = FolderPicker.Show(LayoutHelper.GetActiveWindow(), currentDir, description);

            directory = result != null ? result : null;

            return result != null;
        }

        /// <summary>
        /// A null filter keeps the dialog's default filter. initialDirectory is applied only when
        /// it exists, and it is made absolute with GetFullPath first. The result is returned from
        /// inside try, so the finally block fills filePaths on every way out. After a cancel,
        /// FileNames is empty, so the list is empty.
        /// </summary>
        public bool? ShowOpenFileDialog(string title, string filter, bool mutiselect, string initialDirectory, out List<string> filePaths)
        {
            var dialog = new OpenFileDialog { Multiselect = mutiselect, Title = title };
            if (filter != null)
                dialog.Filter = filter;

            if (initialDirectory != null && Directory.Exists(initialDirectory))
                dialog.InitialDirectory = Path.GetFullPath(initialDirectory);

            try
            {
                bool? result = null;
                // ShowDialog runs inside LayoutHelper.DoSuppressEvents, owned by the owner window.
                // The result has to be captured by the lambda because the helper takes an Action,
                // not a Func.
                LayoutHelper.DoSuppressEvents(()=> result = dialog.ShowDialog(LayoutHelper.GetOwnerWindow()));
                return result;
            }
            finally
            {
                filePaths = dialog.FileNames.ToList();
            }
        }

        /// <summary>
        /// When PrepareDocument returns null, the view model is cleared and completedCallback gets
        /// false at once; no window opens. Otherwise a modeless view is shown and tracked in
        /// _standaloneWindows. The callback fires later from AfterClosed with the window's close
        /// result, and the window is untracked at the same time. DocumentInfo is assigned only
        /// after Show, so the prepared data reaches a view that is already on screen.
        /// </summary>
        public void ShowAutoimportView(DocumentInfo document, Action<bool> completedCallback)
        {
            var viewModel = _viewModelFactory.Create<AutoimportViewModel>();
            var preparedInfo = viewModel.PrepareDocument(document);
            if (preparedInfo == null)
            {
                viewModel.Clear();
                completedCallback(false);
                return;
            }
            var view = new AutoimportView
            {
                DataContext = viewModel,
                RestoreLastFolder = document == null || document.TargetParentId == Guid.Empty
            };
            view.AfterClosed += (o, e) =>
            {
                completedCallback(Welletec.Pilot.Theme.Controls.Windows.Tools.WindowExtensions.GetCloseNonModalWindowResult(view));
                _standaloneWindows.Remove(view);
            };
            view.Show();
            _standaloneWindows.Add(view);
            viewModel.DocumentInfo = preparedInfo;
        }

        /// <summary>
        /// showDocumentPreview picks the view-model class, and only the preview variant receives
        /// template. initRelations pre-fills the relation controls of the object card; the window
        /// is modeless and disposes its view model when closed.
        /// </summary>
        public void ShowCreateObjectDialog(INType objectType, Guid parentId, IReadOnlyDictionary<string, DValue> initAttributes, IReadOnlyDictionary<string, DRelation> initRelations, 
            IViewModelContext viewModelContext, ISelectNode nodeSelector, bool showDocumentPreview, IObject template, string filename = null)
        {
            var selectionService = new SelectionService(viewModelContext.Context.GetRepository(), nodeSelector, UiThreadDispatcher);

            var viewModel = showDocumentPreview 
                ? new ObjectCreateDialogViewModel(objectType, parentId, initAttributes, viewModelContext, selectionService, template, filename)
                : new ObjectCreateDialogViewModelWithoutPreview(objectType, parentId, initAttributes, viewModelContext, selectionService, filename);

            if (initRelations != null)
            {
                foreach (var relation in initRelations)
                {
                    // A relation is matched to the first control whose attribute name equals
                    // relation.Value.Name, and relations with no matching control are skipped. If
                    // two relations share a name, both hit the same control, and the later one
                    // replaces TargetIds with its own single-element list.
                    var controlViewModel = viewModel.ObjectCardViewModel.ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == relation.Value.Name);
                    if (controlViewModel != null)
                    {
                        controlViewModel.IsCreateLink = true;
                        controlViewModel.TargetIds = new List<Guid> { relation.Value.TargetId };                        
                    }
                }
            }


            var objectCardDialogView = new ObjectDialogView { ViewModel = viewModel };
            objectCardDialogView.Closed += (sender, args) =>
            {
                // The view model is disposed only from the Closed event, so it lives exactly as
                // long as the modeless window.
                viewModel.Dispose();
            };
            objectCardDialogView.Show();
        }

        /// <summary>
        /// The smart-folder view model gets this service itself as a dependency. The window is
        /// shown modelessly and is not tracked, so repeated calls open separate windows.
        /// </summary>
        public void ShowCreateSmartFolderDialog(Guid parentId, IContextWrapper context, ISelectNode nodeSelector)
        {
            var selectionService = new SelectionService(context.GetRepository(), nodeSelector, UiThreadDispatcher);
            var viewModel = new SmartFolderCreateDialogViewModel(parentId, context, selectionService, this);
            new SmartFolderDialogView
            {
                DataContext = viewModel
            }.Show();
        }

        public void ShowObjectPropertiesDialog(IObject obj, bool showDocumentPreview)
        {
            // This overload passes a new EmptySelectionService as the node selector and delegates
            // to the overload below.
            ShowObjectPropertiesDialog(obj, new EmptySelectionService(), showDocumentPreview);
        }

        public void ShowObjectPropertiesDialog(IObject obj, ISelectNode nodeSelector, bool showDocumentPreview)
        {
            // Any type id other than SmartFolderTypeId opens the generic edit card with the
            // object's own type; smart folders get their own editor.
            if (obj.Type.Id != SmartFolderTypeId)
            {
                ShowEditObjectDialog(obj, obj.Type, nodeSelector, showDocumentPreview);
            }
            else
            {
                ShowEditSmartFolderDialog(obj, nodeSelector);
            }
        }

        /// <summary>
        /// The four overrides make the factory inject this object, its type, the repository's
        /// object security and a SelectionService over the same repository into whichever
        /// view-model class is resolved. Unity DependencyOverride replaces any registration of the
        /// matching type during that one resolution. Both variants receive identical overrides. The
        /// card window is modeless and disposes its view model when it closes.
        /// </summary>
        private void ShowEditObjectDialog(IObject obj, INType objectType, ISelectNode nodeSelector, bool showPreview)
        {
            var repository = obj.GetRepository();

            DependencyOverride<IObject> objOvveride = new DependencyOverride<IObject>(obj);
            DependencyOverride<INType> typeOverride = new DependencyOverride<INType>(objectType);
            DependencyOverride<IObjectSecurity> securityOverride = new DependencyOverride<IObjectSecurity>(repository.GetObjectSecurity());
            DependencyOverride<ISelectionService> selectionOverride = new DependencyOverride<ISelectionService>(new SelectionService(repository, nodeSelector, UiThreadDispatcher));

            var viewModel = showPreview
                ? _viewModelFactory.Create<ObjectEditDialogViewModel>(objOvveride, typeOverride, securityOverride, selectionOverride)
                : _viewModelFactory.Create<ObjectEditDialogViewModelWithoutPreview>(objOvveride, typeOverride, securityOverride, selectionOverride);

           
            var objectCardDialogView = new ObjectDialogView { ViewModel = viewModel };
            objectCardDialogView.Closed += (sender, args) =>
            {
                viewModel.Dispose();
            };
            objectCardDialogView.Show();
        }

        /// <summary>
        /// The smart-folder editor gets the object, its security and a selection service, but no
        /// type override. Its window is shown modelessly, and nothing here disposes the view model.
        /// </summary>
        private void ShowEditSmartFolderDialog(IObject obj, ISelectNode nodeSelector)
        {
            var repository = obj.GetRepository();
            var objOvveride = new DependencyOverride<IObject>(obj);
            var securityOverride = new DependencyOverride<IObjectSecurity>(repository.GetObjectSecurity());
            var selectionOverride = new DependencyOverride<ISelectionService>(new SelectionService(repository, nodeSelector, UiThreadDispatcher));
            var viewModel = _viewModelFactory.Create<SmartFolderEditDialogViewModel>(objOvveride, securityOverride, selectionOverride);
            new SmartFolderDialogView { DataContext = viewModel }.Show();
        }

        /// <summary>
        /// An open ClientOptionsView in _dialogs is activated instead of opening a second one.
        /// Otherwise the view model is resolved with the given settings service, a fresh
        /// NodeViewModelFactory and the connection info. The window, parented to the owner, is
        /// shown modally through ShowAndStoreSingleDialog, which blocks until it closes.
        /// </summary>
        public void ShowClientOptionsDialog(IClientSettingsService clientSettingsService, IClientConnectionInfoProvider clientConnectionInfo)
        {
            if (TryActivateExistingSingle(typeof(ClientOptionsView)))
            {
                return;
            }

            var viewModel = _viewModelFactory.Create<ClientOptionsViewModel>(
                        new DependencyOverride<IClientSettingsService>(clientSettingsService),
                        new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()),
                        new DependencyOverride<IClientConnectionInfoProvider>(clientConnectionInfo));

            var view = new ClientOptionsView
            {
                DataContext = viewModel
            };
            view.SetParentWindow(LayoutHelper.GetOwnerWindow());
            ShowAndStoreSingleDialog(view);
        }

        /// <summary>
        /// Returns early when an ExtensionsView is registered in _dialogs. The settings view itself
        /// is parented to the owner window and shown modelessly with Show, and it is not added to
        /// _dialogs.
        /// </summary>
        public void ShowCommonSettingsDialog(IContextWrapper context, IExtensionsService extensionsService)
        {
            if (TryActivateExistingSingle(typeof(ExtensionsView)))
            {
                return;
            }

            var view = new CommonSettingsView();
            view.SetParentWindow(LayoutHelper.GetOwnerWindow());
            // IsActive is set in the initializer, so the view model is already active when it
            // becomes the view's DataContext.
            var viewModel = new CommonSettingsManagementViewModel(this, context, extensionsService)
            {
                IsActive = true
            };
            view.DataContext = viewModel;
            view.Show();
        }

        /// <summary>
        /// One extensions explorer at a time: an open one is activated. A new one is resolved from
        /// the factory without overrides, then shown modally and registered.
        /// </summary>
        public void ShowExtensionsExplorer()
        {
            if (TryActivateExistingSingle(typeof(ExtensionsView)))
            {
                return;
            }

            var extensionsView = new ExtensionsView();
            extensionsView.SetParentWindow(LayoutHelper.GetOwnerWindow());
            var extensionsViewModel = _viewModelFactory.Create<ExtensionsExplorerViewModel>();
            extensionsView.DataContext = extensionsViewModel;
            ShowAndStoreSingleDialog(extensionsView);
        }

        /// <summary>
        /// A ContextWrapper from the factory supplies the repository and file-storage overrides.
        /// GetWindowToShow wraps the CacheManagement content in a window titled with the view
        /// model's Title. TryActivateExistingSingle also compares each window's Content type, which
        /// is how a later call finds this wrapped CacheManagement and activates it.
        /// </summary>
        public void ShowCacheManagementDialog()
        {
            if (TryActivateExistingSingle(typeof(Dialogs.CacheManagement.CacheManagement)))
            {
                return;
            }

            var context = _viewModelFactory.Create<ContextWrapper>();
            var viewModel = _viewModelFactory.Create<Dialogs.CacheManagement.CacheManagementViewModel>(
                new DependencyOverride<IProjectionsRepository>(context.GetRepository()),
                new DependencyOverride<Welletec.Pilot.LocalStorage.IFileStorage>(context.GetFileStorage()));
            var view = new Dialogs.CacheManagement.CacheManagement { DataContext = viewModel };
            ShowAndStoreSingleDialog(GetWindowToShow(view, new DialogOptions(viewModel.Title, false), false));
        }

        /// <summary>
        /// The document templates manager in a window of its own; an open one is brought to the
        /// front.
        /// </summary>
        public void ShowDocumentTemplatesManager()
        {
            // The existence check and the creation run inside the same action passed to
            // OnUiThreadAsync, not on the calling thread.
            OnUiThreadAsync(() =>
            {
                if (ActivateIfExists(typeof(DocumentTemplates.TemplatesManagerView)))
                    return;

                var viewModel = _viewModelFactory.Create<DocumentTemplates.TemplatesManagerViewModel>();
                ShowStandaloneDialog(new DocumentTemplates.TemplatesManagerView { DataContext = viewModel }, new DialogOptions(viewModel.Title, true));
            });
        }

        /// <summary>
        /// Only one options dialog at a time. The connection-info provider is injected through an
        /// override, and the window takes its Title from the view model.
        /// </summary>
        public void ShowOptionsDialog(IClientConnectionInfoProvider clientConnectionInfo)
        {
            if (TryActivateExistingSingle(typeof(OptionsDialogView)))
            {
                return;
            }

            var viewModel = _viewModelFactory.Create<OptionsDialogViewModel>(new DependencyOverride<IClientConnectionInfoProvider>(clientConnectionInfo));
            var view = new OptionsDialogView { DataContext = viewModel, Title = viewModel.Title };
            // The cache cleaner part is shown by its data template.
            view.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Welletec.Pilot.Desktop;component/038/DialogViewTemplates.xaml", UriKind.Relative) });
            // The window is parented before ShowAndStoreSingleDialog, because that helper calls
            // ShowDialog, which blocks until close.
            view.SetParentWindow(LayoutHelper.GetOwnerWindow());
            ShowAndStoreSingleDialog(view);
        }

        /// <summary>
        /// Uniqueness is keyed on the view model's runtime type, which is compared with each
        /// registered window's own type and its Content type. A match is activated; otherwise the
        /// view model is wrapped by GetWindowToShow and shown modally.
        /// </summary>
        public void ShowSingleDialog(object viewModel, DialogOptions dialogOptions)
        {
            if (TryActivateExistingSingle(viewModel.GetType()))
            {
                return;
            }

            var dialog = GetWindowToShow(viewModel, dialogOptions, false);
            ShowAndStoreSingleDialog(dialog);
        }

        /// <summary>
        /// In Standalone mode the window appears in the taskbar and gets no parent. In Dependent
        /// mode it is hidden from the taskbar and parented to the owner window. In both modes it is
        /// registered as a single dialog.
        /// </summary>
        public void ShowAboutDialog(LicenseExternalData licenseDataEx, DialogShowMode mode)
        {
            if (TryActivateExistingSingle(typeof(AboutDialogView)))
            {
                return;
            }

            var viewModel = new AboutDialogViewModel(SpecialDirectoryProvider.ProductName, licenseDataEx, SpecialDirectoryProvider.GetLogFolder());
            var dialog = new AboutDialogView { DataContext = viewModel, ShowInTaskbar = mode == DialogShowMode.Standalone };
            if (mode == DialogShowMode.Dependent)
            {
                dialog.SetParentWindow(LayoutHelper.GetOwnerWindow());
            }
            ShowAndStoreSingleDialog(dialog);
        }

        /// <summary>
        /// The user-details window is owned by the owner window and shown modally. It is not
        /// registered in _dialogs, so nothing stops a second one from opening once the first
        /// closes.
        /// </summary>
        public void ShowUserDetailsDialog(int personId)
        {
            var viewModel = _viewModelFactory.Create<UserDetailsHostViewModel>(new DependencyOverride<int>(personId));
            var dialog = new UserDetailsView { Owner = LayoutHelper.GetOwnerWindow(), DataContext = viewModel };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Callers may pass either a Window subclass or a content type, since both the window type
        /// and x.Content's type are compared. Null entries are skipped. The first match is
        /// activated and true is returned; false means nothing of that type is open.
        /// </summary>
        private bool TryActivateExistingSingle(Type contentType)
        {
            var dialog = _dialogs.FirstOrDefault(x => x!= null && (x.GetType() == contentType || x.Content?.GetType() == contentType));
            if (dialog != null)
            {
                dialog.Activate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The window is registered before ShowDialog because ShowDialog blocks until the window
        /// closes. Adding it afterwards would register a window that is already closed. The Closed
        /// handler removes the entry, so the next request builds a fresh window.
        /// </summary>
        private void ShowAndStoreSingleDialog(Window dialog)
        {
            _dialogs.Add(dialog);
            dialog.Closed += (s, a) =>
            {
                _dialogs.Remove(dialog);
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// If the help file is missing, an error is shown with the expected path formatted into its
        /// solution text, and nothing is started. Otherwise Process.Start is given the help file
        /// path.
        /// </summary>
        public void ShowHelp()
        {
            var helpFile = SpecialDirectoryProvider.HelpFilename;
            if (!File.Exists(helpFile))
            {
                ShowError(VisualElements.Properties.Resources.FindHelpFileError, VisualElements.Properties.Resources.FindHelpFileProcess, string.Format(VisualElements.Properties.Resources.FindHelpFileSolution, helpFile));
                return;
            }
            System.Diagnostics.Process.Start(helpFile);
        }

        /// <summary>
        /// The recycle bin is keyed on its view-model type. ShowStandaloneDialog gets null options,
        /// so any defaults are left to that helper.
        /// </summary>
        public void ShowRecycleBinDialog()
        {
            OnUiThreadAsync(() =>
            {
                if (ActivateIfExists(typeof(Dialogs.RecycleBin.RecycleBinViewModel)))
                    return;

                ShowStandaloneDialog(_viewModelFactory.Create<Dialogs.RecycleBin.RecycleBinViewModel>(), null);
            });
        }

        /// <summary>
        /// result starts as false and is overwritten inside the action handed to OnUiThread. It is
        /// read after OnUiThread returns, so it carries the dialog outcome only once that action
        /// has run.
        /// </summary>
        public bool? ShowDialogOnUiThread(object content, DialogOptions options = null)
        {
            bool? result = false;

            OnUiThread(() =>
            {
                result = ShowDialog(content, options);
            });

            return result;
        }

        public IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(string caption, string okButtonText, Guid? parentId = null)
        {
            // The canOk function here always returns (true, null), so any selection can be
            // confirmed. The caption becomes the DialogOptions title.
            return ShowObjectsExplorerDialog(x => Task.FromResult(new Tuple<bool, string>(true, null)), okButtonText, new DialogOptions(caption), parentId);
        }

        public IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, string okButtonText, DialogOptions options, Guid? parentId = null)
        {
            return ShowObjectsExplorerDialog(canOkFunc, okButtonText, options, false, parentId);
        }

        /// <summary>
        /// Options are copied onto the explorer view model. The OK caption is replaced only when
        /// one is given. When parentId is set, the object list first navigates to that node.
        /// SelectedObjects is returned only on a true result; false and null both give an empty
        /// list, never null.
        /// </summary>
        public IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, string okButtonText, DialogOptions options, bool returnSourceObjectsForShortcuts, Guid? parentId = null)
        {
            var viewModel = CreateObjectsExplorerViewModel(canOkFunc, okButtonText);


            viewModel.AllowMultiselect = options.AllowMultiselect;
            viewModel.Title = options.Title;
            viewModel.ReturnSourceObjectsForShortcuts = returnSourceObjectsForShortcuts;
            if (!string.IsNullOrEmpty(options.OkButtonCaption))
            {
                viewModel.SetOkCommandCaption(options.OkButtonCaption);
            }
            if (parentId != null)
            {
                viewModel.ObjectListViewerViewModel.ShowNode(new NavigationTarget(parentId.Value), true);

            }

            var dialogResult = ShowDialog(viewModel, options);

            return dialogResult ?? false
                ? viewModel.SelectedObjects
                : new List<INodeViewModel>();
        }

        /// <summary>
        /// Unlike the objects explorer, Title here is overwritten only when options supply a
        /// non-empty one. As there, only a true result returns SelectedTasks; otherwise the list is
        /// empty.
        /// </summary>
        public IEnumerable<INextTaskTreeNode> ShowTasksExplorerDialog(Func<IEnumerable<IObject>, bool> canOkFunc, DialogOptions options)
        {
            var viewModel = CreateTasksExplorerViewModel(canOkFunc);
            viewModel.AllowMultiselect = options.AllowMultiselect;

            if (!string.IsNullOrEmpty(options.OkButtonCaption))
            {
                viewModel.SetOkCommandCaption(options.OkButtonCaption);
            }
            if (!string.IsNullOrEmpty(options.Title))
            {
                viewModel.Title = options.Title;
            }

            var dialogResult = ShowDialog(viewModel, options);

            return dialogResult ?? false
                ? viewModel.SelectedTasks
                : new List<INextTaskTreeNode>();
        }

        /// <summary>
        /// The changes describe objects being created. The parent and the id of the new workflow
        /// are derived from them by the two helpers below. All change DTOs are copied into a
        /// TemplateValue typed with workflowTypeId, and TemplateFiller applies it to the view model
        /// with an empty HashSet&lt;string&gt;. Null options become PureWindowDialogOptions before
        /// the OK caption is read, and the dialog is shown standalone.
        /// </summary>
        public void ShowWorkflowDialog(int workflowTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions options = null)
        {
            var context = _viewModelFactory.Create<IViewModelContext>();
            var repository = context.Context.GetRepository();
            var workflowType = repository.GetType(workflowTypeId);
            var parent = GetParentOfNewObjectFromChanges(repository, changes, workflowType);
            var nextWorkflowId = GetGuidOfNewObjectFromChanges(changes, workflowType);
            var viewModel = new WorkflowDialogViewModel(workflowType, parent, context, null, nextWorkflowId);
            var template = new TemplateValue { TypeId = workflowTypeId };
            template.Changes.AddRange(changes.Values.Select(c => c.Dto));
            TemplateFiller.Fill(template, viewModel, new HashSet<string>());
            if (options == null)
            {
                options = DialogOptions.PureWindowDialogOptions;
            }
            if (!string.IsNullOrEmpty(options.OkButtonCaption))
            {
                viewModel.SetOkCommandCaption(options.OkButtonCaption);
            }
            ShowStandaloneDialog(viewModel, options);
        }

        /// <summary>
        /// This follows the same steps as ShowWorkflowDialog, but builds a
        /// CreateNextTaskDialogViewModel for the task type instead.
        /// </summary>
        public void ShowTaskDialog(int taskTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions options = null)
        {
            var context = _viewModelFactory.Create<IViewModelContext>();
            var repository = context.Context.GetRepository();
            var taskType = repository.GetType(taskTypeId);
            var parent = GetParentOfNewObjectFromChanges(repository, changes, taskType);
            var nextTaskId = GetGuidOfNewObjectFromChanges(changes, taskType);
            var viewModel = new CreateNextTaskDialogViewModel(taskType, parent, context, null, nextTaskId);
            var template = new TemplateValue {TypeId = taskTypeId};
            template.Changes.AddRange(changes.Values.Select(c => c.Dto));
            TemplateFiller.Fill(template, viewModel, new HashSet<string>());
            if (options == null)
            {
                options = DialogOptions.PureWindowDialogOptions;
            }
            if (!string.IsNullOrEmpty(options.OkButtonCaption))
            {
                viewModel.SetOkCommandCaption(options.OkButtonCaption);
            }
            ShowStandaloneDialog(viewModel, options);
        }

        /// <summary>
        /// Only changes with a null Old and a non-empty New.ParentId are considered. Their parents
        /// are loaded, and only those whose type lists creatingType.Id among its Children are kept.
        /// The method returns exactly one candidate, or null if there are none or several. Example:
        /// new objects under parents A and B, where only A's type allows the creating type, give A.
        /// </summary>
        private static IObject GetParentOfNewObjectFromChanges(IProjectionsRepository repository, IReadOnlyDictionary<Guid, INChange> changes, INType creatingType)
        {
            var ids = changes
                .Where(x => x.Value.Old == null && x.Value.New.ParentId != Guid.Empty).Select(y => y.Value.New.ParentId);

            var parents = repository.GetObjects(ids)
                .Where(x => x.Type.Children.Contains(creatingType.Id))
                .ToList();

            if (parents.Count != 1)
            {
                return null;
            }
            return parents.First();
        }
        /// <summary>
        /// Among changes with a null Old, a non-empty New.Id and New.TypeId equal to
        /// creatingType.Id, the method returns the id only if there is exactly one; none or several
        /// give Guid.Empty. Example: a change set creating one task and two objects of other types
        /// yields that task's id.
        /// </summary>
        private static Guid GetGuidOfNewObjectFromChanges(IReadOnlyDictionary<Guid, INChange> changes, INType creatingType)
        {
            var ids = changes
                .Where(x => x.Value.Old == null && x.Value.New.Id != Guid.Empty && x.Value.New.TypeId == creatingType.Id).Select(y => y.Value.New.Id).ToList();

            if (ids.Count != 1)
            {
                return Guid.Empty;
            }
            return ids.First();
        }

        /// <summary>
        /// The task is looked up by id in the repository of a freshly resolved view-model context
        /// and passed straight to the edit view model. Null options fall back to
        /// PureWindowDialogOptions.
        /// </summary>
        public void ShowEditTaskDialog(Guid taskId, bool isReadonly, DialogOptions options = null)
        {
            var viewModelContext = _viewModelFactory.Create<IViewModelContext>();
            var repository = viewModelContext.Context.GetRepository();
            var task = repository.GetObject(taskId);
            var viewModel = new EditNextTaskDialogViewModel(viewModelContext, task, isReadonly);
            if (options == null)
            {
                options = DialogOptions.PureWindowDialogOptions;
            }
            ShowStandaloneDialog(viewModel, options);
        }

        /// <summary>
        /// Node settings restored by serializationId are combined with the config's element types
        /// in a NodeViewModelFactorySetup. After the dialog closes, whatever its result,
        /// factorySetup.Nodes is saved back under the same id. If ShowDialog throws, the save is
        /// skipped, but checkedNodes is still filled in finally.
        /// </summary>
        public bool? ShowReferenceBookView(IProjectionsRepository repository, ReferenceBookConfiguration config, string serializationId, DialogOptions options, out IList<IObject> checkedNodes)
        {
            var settings = NodeSupportSettings.Restore(serializationId);

            var factorySetup = new NodeViewModelFactorySetup(settings.Nodes, config.ElementsTypes);

            // The filter gets the repository through a lambda that returns the parameter, not
            // through a lookup.
            var listViewTypeFilter = new ListViewTypeFilter(() => repository);
            var viewModel = _viewModelFactory.Create<ReferenceBookViewModel>(
                            new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(listViewTypeFilter)),
                            new DependencyOverride<IBookConfiguration>(config),
                            new DependencyOverride<INodeViewModelFactory>(factorySetup),
                            new DependencyOverride<string>(Client.Properties.Resources.ReferenceBook));

            if (!string.IsNullOrEmpty(options.Title))
            {
                viewModel.Title = options.Title;
            }
            if (!string.IsNullOrEmpty(options.OkButtonCaption))
            {
                viewModel.SetOkCommandCaption(options.OkButtonCaption);
            }

            viewModel.SetAllowChecking(options.AllowChecking);
            viewModel.SetAllowMultiselect(options.AllowMultiselect);
            // A null CheckedNodes passes null on. Otherwise Cast<Guid> throws InvalidCastException
            // when the list is enumerated if any element is not a boxed Guid.
            viewModel.SetCheckedNodes(options.CheckedNodes?.Cast<Guid>().ToList());

            try
            {
                var dialogResult = ShowDialog(viewModel, options);
                settings.Save(factorySetup.Nodes);

                return dialogResult;
            }
            finally
            {
                // Grouping by Id and taking First keeps the first item for each Id, in order. For
                // example, selected items with Ids X, Y, X give the StorageItems of X and Y. This
                // runs for every result, including cancel.
                checkedNodes = viewModel.GetSelectedItems().GroupBy(x => x.Id).Select(x => x.First()).Select(x => x.StorageItem).ToList();
            }
        }

        /// <summary>
        /// Built like ShowReferenceBookView, with the ElementBook caption, but node settings are
        /// only restored, never saved. When the result is not true this returns null rather than an
        /// empty list.
        /// </summary>
        public IList<IObject> ShowElementBookView(IProjectionsRepository repository, ElementBookDescription config, string serializationId, DialogOptions options)
        {

            var factorySetup = new NodeViewModelFactorySetup(
                                    NodeSupportSettings.Restore(serializationId).Nodes,
                                    config.ElementsTypes);

            var listViewTypeFilter = new ListViewTypeFilter(() => repository);

            var viewModel = _viewModelFactory.Create<ReferenceBookViewModel>(
                new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(listViewTypeFilter)),
                new DependencyOverride<IBookConfiguration>(config),
                new DependencyOverride<INodeViewModelFactory>(factorySetup),
                new DependencyOverride<string>(Client.Properties.Resources.ElementBook));

            if (!string.IsNullOrEmpty(options.Title))
            {
                viewModel.Title = options.Title;
            }

            if (!string.IsNullOrEmpty(options.OkButtonCaption))
            {
                viewModel.SetOkCommandCaption(options.OkButtonCaption);
            }
            viewModel.SetAllowChecking(options.AllowChecking);
            viewModel.SetAllowMultiselect(options.AllowMultiselect);
            viewModel.SetCheckedNodes(options.CheckedNodes?.Cast<Guid>().ToList());

            var dialogResult = ShowDialog(viewModel, options);

            return dialogResult ?? false
                ? viewModel.GetSelectedItems().GroupBy(x => x.Id).Select(x => x.First()).Select(x => x.StorageItem).ToList()
                : null;
        }

        /// <summary>
        /// The selector view is wrapped by GetWindowToShow and forced to a width of 900 before it
        /// is shown modally. result is filled in finally from SignatureRoles as (PositionId,
        /// SelectedRole) pairs, whatever the dialog outcome.
        /// </summary>
        public bool? ShowSignatureRequestViewPickerDialog(IProjectionsRepository repository, out IReadOnlyList<(int, string)> result)
        {
            var view = new PositionsSelectorView();
            var viewModel = new SignatureRequestViewModel(repository);
            view.DataContext = viewModel;

            try
            {
                var options = new DialogOptions(ClientCore.Properties.Resources.OrganisationStructure, true);
                var window = GetWindowToShow(view, options, false);
                window.Width = 900;
                return window.ShowDialog();
            }
            finally
            {
                result = viewModel.SignatureRoles.Select(p => (p.PositionId, p.SelectedRole)).ToList();
            }
        }

        /// <summary>
        /// Caption and title are written directly onto the view's btnAdd and Title, and only when
        /// they are non-empty. The preset checked and checked-disabled units are applied only when
        /// they are non-null.
        /// </summary>
        public IEnumerable<int> ShowOrganisationUnitsPickerDialog(IProjectionsRepository repository, PositionDialogOption positionOptions)
        {
            var view = new OrgStructureView();
            if (!string.IsNullOrEmpty(positionOptions.OkButtonCaption))
            {
                view.btnAdd.Content = positionOptions.OkButtonCaption;
            }
            if (!string.IsNullOrEmpty(positionOptions.Title))
            {
                view.Title = positionOptions.Title;
            }

            var viewModel = new OrgStructureViewModel(repository, positionOptions.AllowMultiselect, positionOptions.AllowChecking, positionOptions.ShowOnlyAssigned,
                positionOptions.ShowGroups, positionOptions.AllowDepartmentChecking, positionOptions.AllowPositionsChecking, positionOptions.DepartmentRootOrgUnit);
            if (positionOptions.CheckedOrgUnits != null)
            {
                viewModel.CheckOrgUnits(positionOptions.CheckedOrgUnits);
            }
            if (positionOptions.CheckedDisabledOrgUnits != null)
            {
                viewModel.CheckDisableOrgUnit(positionOptions.CheckedDisabledOrgUnits);
            }
            view.DataContext = viewModel;

            var result = ShowDialog(view, positionOptions);
            // On a true result with non-null SelectedOrgUnits, their Ids are returned. Otherwise
            // the caller's CheckedOrgUnits come back, or an empty list when those are null, so a
            // cancel returns the starting selection.
            if (result.HasValue && result.Value && viewModel.SelectedOrgUnits != null)
            {
                return viewModel.SelectedOrgUnits.Select(x => x.Id);
            }
            return positionOptions.CheckedOrgUnits ?? new List<int>();
        }

        /// <summary>
        /// The loop ends only on cancel or on an accepted pick. A pick with any file off the
        /// storage's virtual drive shows an info message and reopens the picker. With
        /// virtualDriveOnly false, every pick is accepted. Settings are restored again on each
        /// pass.
        /// </summary>
        public List<string> ShowSelectSourceFileDialog(IPilotStorage storage, string title, bool allowMultiselect, string settingsSerializationId, string initialDirectory, string filter = null, bool virtualDriveOnly = true)
        {
            var settings = new PilotStoragePathSettingsSerialization(settingsSerializationId);
            while (true)
            {
                if (!string.IsNullOrEmpty(settingsSerializationId))
                {
                    SettingsSerializer.Current.Restore(settings);
                }

                var root = PathConverter.GetVirtualDriveRootPath(storage);
                // A caller-given directory is combined with the drive root. Otherwise the
                // remembered relative path is combined with it, or the root itself is used. On a
                // later pass initialDirectory is already rooted, and Path.Combine returns a rooted
                // second argument unchanged, so it is not doubled. Example: root P:\ and
                // remembered Projects\A give P:\Projects\A.
                initialDirectory = string.IsNullOrEmpty(initialDirectory) ? (string.IsNullOrEmpty(settings.Path) ? root : Path.Combine(root, settings.Path)) : Path.Combine(root, initialDirectory);
                // A folder that no longer exists falls back to the drive root.
                if (!Directory.Exists(initialDirectory))
                {
                    initialDirectory = root;
                }
                // The ! binds to the bool? first, so null stays null and ?? true turns it into
                // true. The branch is taken on false or null, which means cancel, and whatever
                // file list the dialog produced is returned.
                if (!ShowOpenFileDialog(title, filter, allowMultiselect, initialDirectory, out var result) ?? true)
                {
                    return result;
                }
                // Each selected path must belong to this storage's virtual drive, checked through
                // storage.ClientName.
                var isOnVD = !virtualDriveOnly || result.All(x => ShellClientConstants.IsVirtualDrivePathFor(x, storage.ClientName));

                if (!isOnVD)
                {
                    ShowInfo(Client.Properties.Resources.UnableToSelectTheSourceFile, string.Format(Client.Properties.Resources.SourceFileShouldBeLocatedOnPilotStorageWarning, _settingsProvider.DriveLabel));
                }
                else
                {
                    var srcFile = result.FirstOrDefault();
                    if (srcFile != null && !string.IsNullOrEmpty(settingsSerializationId) && virtualDriveOnly)
                    {
                        // The first file's folder is remembered relative to its root. Example:
                        // P:\Projects\A\plan.dwg, with root P:\ stripped, becomes
                        // Projects\A\plan.dwg, whose directory Projects\A is saved. This happens
                        // only with a settings id and virtualDriveOnly.
                        settings.Path = Path.GetDirectoryName(srcFile.Substring(Path.GetPathRoot(srcFile).Length));
                        SettingsSerializer.Current.Save(settings);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// The folder picker works like the file picker, but a cancel returns null, and the
        /// virtual-drive rule always applies.
        /// </summary>
        public string ShowSelectSourceFolderDialog(IPilotStorage storage, string title, string settingsSerializationId, string initialDirectory)
        {
            var settings = new PilotStoragePathSettingsSerialization(settingsSerializationId);
            while (true)
            {
                if (!string.IsNullOrEmpty(settingsSerializationId))
                {
                    SettingsSerializer.Current.Restore(settings);
                }

                var root = PathConverter.GetVirtualDriveRootPath(storage);
                initialDirectory = string.IsNullOrEmpty(initialDirectory) ? (string.IsNullOrEmpty(settings.Path) ? root : Path.Combine(root, settings.Path)) : Path.Combine(root, initialDirectory);
                if (!Directory.Exists(initialDirectory))
                {
                    initialDirectory = root;
                }

                // The same precedence applies as in the file picker: false or null, meaning
                // cancel, leaves with null.
                if (!ShowOpenDirectoryDialog(title, initialDirectory, out var result) ?? true)
                {
                    return null;
                }
                
                var isOnVD = ShellClientConstants.IsVirtualDrivePathFor(result, storage.ClientName);

                if (!isOnVD)
                {
                    ShowInfo(Client.Properties.Resources.UnableToSelectTheSourceFolder, string.Format(Client.Properties.Resources.SourceFolderShouldBeLocatedOnPilotStorageWarning, _settingsProvider.DriveLabel));
                }
                else
                {
                    if (result != null && !string.IsNullOrEmpty(settingsSerializationId))
                    {
                        // The folder itself is saved without its root. For example, P:\Projects\A
                        // is stored as Projects\A and restored under the root next time.
                        settings.Path = result.Substring(Path.GetPathRoot(result).Length);
                        SettingsSerializer.Current.Save(settings);
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Shows an OK-only message box with the fixed-size dialog options and ignores its result.
        /// </summary>
        public void ShowInfo(string title, string message)
        {
            var viewModel = new MessageBoxModel(title, message, MessageBoxButton.OK);
            ShowDialog(viewModel, DialogOptions.FixedSizeDialogOptions);
        }

        public void ShowServerError(string message)
        {
            // The server message is prefixed with the ServerException resource text and paired
            // with the contact-administrator recommendation as the solution.
            ShowError(Client.Properties.Resources.ServerException + ": " + message, null, Client.Properties.Resources.ContactAdministratorRecomendation);
        }

        public void ShowUnacceptedError(IChangeObjectExceptionInfo exceptionInfo, IContextWrapper wrapper)
        {
            OnUiThreadAsync(() =>
            {
                // Deduplication is per changeset: a standalone window whose DataContext is an
                // UnacceptedExceptionDialogViewModel with the same Identity as
                // exceptionInfo.ChangesetIdentity stops the method. That window is not activated.
                var dialog = GetStandaloneWindow(d =>
                {
                    var unacceptedDataContext = d.DataContext as UnacceptedExceptionDialogViewModel;
                    if (unacceptedDataContext == null)
                    {
                        return false;
                    }
                    return unacceptedDataContext.Identity == exceptionInfo.ChangesetIdentity;
                });

                if (dialog != null)
                {
                    return;
                }
                
                
                
                // GetEntryAssembly can return null, for example when the process was not started
                // from a managed executable, so GetCallingAssembly is used instead. The assembly's
                // name locates the 16-pixel icon resource.
                var entry = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();

               
                var imageSource = ImageLoader.LoadIcon(entry.GetName().Name, "Images/icon.ico", 16);

                var viewModel = new UnacceptedExceptionDialogViewModel(exceptionInfo, entry, imageSource, wrapper,
                   wrapper.GetNavigationProvider(), new ContextDispatcher(Dispatcher.CurrentDispatcher));

                dialog = new UnacceptedExceptionDialog
                {
                    DataContext = viewModel,
                    ShowInTaskbar = true,
                    Owner = LayoutHelper.GetOwnerWindow()
                };
                dialog.SetValue(StandaloneWindowBehavior.EnableProperty, true);

                // The dialog is registered before the blocking ShowDialog, so a repeated report
                // for the same changeset finds it while it is open. The Closed handler removes it
                // again.
                _standaloneWindows.Add(dialog);

                dialog.Closed += (s, a) =>
                {
                    _standaloneWindows.Remove(dialog);
                };

                dialog.ShowDialog();                
            });
        }

        public void ShowException(string processName, Exception exception)
        {
            // The exception is logged on the calling thread before any UI work, so it is recorded
            // even if the dialog cannot be shown.
            _logger.ErrorFormat(exception.ToString(), exception);
            OnUiThread(() =>
            {
                try
                {
                    var entry = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly());
                    var imageSource = ImageLoader.LoadIcon(entry.GetName().Name, "Images/icon.ico", 16);

                    var view = new ExceptionDialog
                    {
                        DataContext = new ExceptionDialogViewModelBuilder(new[] { typeof(PilotServerException) }, entry)
                        .Exception(processName, exception, imageSource)
                    };

                    var owner = LayoutHelper.GetOwnerWindow();

                    // A local function is used instead of a lambda so the handler can unsubscribe
                    // itself by name. Each subscription therefore shows the deferred dialog at
                    // most once.
                    void OnOwnerActivated(object s, EventArgs e)
                    {
                        owner.Activated -= OnOwnerActivated;
                        //после активации могут затереть свойства owner и modal, поэтому снова
                        view.Owner = owner;
                        view.ShowDialog();
                    }

                    try
                    {
                        view.Owner = owner;
                        view.ShowDialog();
                    }
                    catch (InvalidOperationException)
                    {
                        // WPF throws InvalidOperationException from Owner or ShowDialog in some
                        // window states. In that case showing is postponed until the owner is next
                        // activated.
                        owner.Activated += OnOwnerActivated;
                    }                    
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// This overload also logs first and then runs the base implementation through OnUiThread.
        /// </summary>
        public override void ShowException(Exception exception)
        {
            _logger.ErrorFormat(exception.ToString(), exception);
            OnUiThread(() =>
            {
                base.ShowException(exception);
            });
        }

        public void ShowProjectFiles(string pathToOpen)
        {
            // Explorer.ActivateSelected is queued on the application dispatcher with RunAsync, so
            // the call returns without waiting. OpenFolderInExplorer below does the same.
            Application.Current.Dispatcher.RunAsync(() => Explorer.ActivateSelected(pathToOpen));
        }

        public void ShowAndSelectProjectFile(string pathToOpen)
        {
            // This is the same queued call, but passes false as the second argument to
            // ActivateSelected.
            Application.Current.Dispatcher.RunAsync(() => Explorer.ActivateSelected(pathToOpen, false));
        }

        public void OpenFolderInExplorer(string pathToOpen)
        {
            Application.Current.Dispatcher.RunAsync(() => Explorer.ActivateSelected(pathToOpen));
        }

        public bool? ShowSaveAsImageDialog(SaveAsImageDialogViewModel viewModel, out string directoryPath, out string quality, out string imageType)
        {
            var view = new SaveAsImageDialogView { DataContext = viewModel };
            view.SetParentWindow(LayoutHelper.GetOwnerWindow());
            // The three out values are read from the view after the modal dialog closes, whatever
            // the result, so a cancel still yields the view's last selections.
            var result = view.ShowDialog();
            directoryPath = view.SelectedPath;
            quality = view.SelectedQuality;
            imageType = view.SelectedFormat;
            return result;
        }

        public bool? ShowSaveProjectDialog(SaveProjectDialogViewModel viewModel)
        {
            var dialog = new SaveProjectDialogView { DataContext = viewModel };
            dialog.SetParentWindow(LayoutHelper.GetOwnerWindow());
            var result = dialog.ShowDialog();
            // Export starts only on a true result; false or null just return it.
            if (result == true)
            {
                viewModel.StartExport();
            }
            return result;
        }

        public bool? ShowActionConfirmationDialog(string title, string message)
        {
            // This is a Yes/No message box with fixed-size options, and its nullable result is
            // passed through unchanged.
            var viewModel = new MessageBoxModel(title, message, MessageBoxButton.YesNo);
            return ShowDialog(viewModel, DialogOptions.FixedSizeDialogOptions);
        }

        public bool? ShowActionConfirmationDialog(string title, string message, string yesButtonCaption, string noButtonCaption)
        {
            // The cancel caption is an empty string, so only Yes and No captions are supplied.
            var viewModel = new YesNoCancelMessageBoxModel(title, message, MessageBoxButton.YesNo, yesButtonCaption, string.Empty, noButtonCaption);
            var view = new YesNoCancelMessageBoxView { DataContext = viewModel };
            var options = new DialogOptions(title);
            var result = ShowDialog(view, options);
            // Pressing No maps to null rather than false. Any other close passes ShowDialog's
            // result through.
            return viewModel.IsNoPressed ? (bool?)null : result;
        }

        bool? IDialogService.ShowActionConfirmationDialogWithCancel(string title, string message, string yesButtonCaption, string noButtonCaption,
            string cancelButtonCaption)
        {
            // The explicit interface member forwards all five captions unchanged to this class's
            // ShowActionConfirmationDialogWithCancel.
            return ShowActionConfirmationDialogWithCancel(title, message, yesButtonCaption, noButtonCaption, cancelButtonCaption);
        }

        public void ShowUserProfileWindow(UserProfileViewModel viewModel)
        {
            // A UserProfileWindow already in _standaloneWindows is reused and given the new view
            // model; otherwise a new window is made. Either way it is owned by the owner window
            // and shown modelessly.
            var window = _standaloneWindows.FirstOrDefault(x => x is UserProfileWindow) as UserProfileWindow ?? new UserProfileWindow();
            window.DataContext = viewModel;
            window.Owner = LayoutHelper.GetOwnerWindow();
            _standaloneWindows.Add(window);
            window.Closed += (s, a) =>
            {
                _standaloneWindows.Remove(window);
            };
            window.Show();
        }

        /// <summary>
        /// viewModel.Run starts the action before the modal ShowDialog, so the work is under way
        /// while the window is up, and the caller stays blocked until it closes. Closing the window
        /// always executes CancelCommand with a null parameter. processName replaces WindowTitle
        /// only when non-empty.
        /// </summary>
        public void ShowLongProcessDialogSync(string processInfo, string processName, string solution, Action<CancellationToken> action, Action continueWithAction = null, bool cancelationEnabled = true)
        {
            var view = new ProcessView();
            var viewModel = new ProcessViewModel(processInfo, solution, this, cancelationEnabled);
            view.Closed += (s, a) =>
            {
                viewModel.CancelCommand.Execute(null);
            };
            view.DataContext = viewModel;
            if (!string.IsNullOrEmpty(processName))
            {
                viewModel.WindowTitle = processName;
            }

            view.Owner = LayoutHelper.GetOwnerWindow();
            view.ShowInTaskbar = false;
            viewModel.Run(action, continueWithAction);
            view.ShowDialog();
        }

        public bool? ShowSaveFileDialog(string fileName, string directory, out string filePath, string filter, string title)
        {
            // Directory.Exists is false for null or missing paths, so either becomes an empty
            // InitialDirectory.
            if (!Directory.Exists(directory))
            {
                directory = "";
            }
            // fileName is split in two. For example, report.pdf becomes FileName report and
            // DefaultExt .pdf, since GetExtension keeps the dot.
            var dialog = new SaveFileDialog        
                {
                    Title = title,
                    FileName = Path.GetFileNameWithoutExtension(fileName),
                    DefaultExt = Path.GetExtension(fileName),
                    Filter = filter,
                    InitialDirectory = directory
                };

            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                // Assigned in finally so the out value is set on every way out. After a cancel it
                // holds whatever FileName the dialog kept.
                filePath = dialog.FileName;
            }
        }

        public void ShowBatchPrintDialog(List<Guid> selectedObjectsIds, IViewModelContext viewModelContext)
        {
            OnUiThreadAsync(() =>
            {
                // The window is shown modelessly before AddFiles, so the selected objects are
                // added to a dialog that is already visible.
                var viewModel = new BatchPrintDialogViewModel(viewModelContext, this, new ExceptionInvoker());
                new BatchPrintDialog { DataContext = viewModel }.Show();
                viewModel.AddFiles(selectedObjectsIds);
            });          
        }

        public void ShowProjectsExplorer(IEnumerable<string> fileNames)
        {
            OnUiThreadAsync(() =>
            {
                // One projects explorer at a time, keyed on its view-model type. The filter reads
                // the repository lazily through the context wrapper.
                if (ActivateIfExists(typeof(ProjectsExplorerViewModel)))
                    return;

                var context = _viewModelFactory.Create<IContextWrapper>();
                var filter = new ListViewTypeFilter(() => context.GetRepository());

                var viewModel = _viewModelFactory.Create<ProjectsExplorerViewModel>(new DependencyOverride<ObjectsViewProperties>(new ObjectsViewProperties(filter)), new DependencyOverride<INodeViewModelFactory>(new NodeViewModelFactory()));

                ShowStandaloneDialog(viewModel, null);
            });
        }

        public void ShowUpdateDialog(UpdateDialogViewModel viewModel)
        {
            OnUiThreadAsync(() =>
            {
                // The search covers all application windows, not only tracked ones. An existing
                // update dialog is activated, and the passed viewModel is not applied to it.
                var view = Application.Current.Windows.OfType<UpdateDialogView>().FirstOrDefault();
                if (view != null)
                {
                    view.Activate();
                }
                else
                {
                    // A new window is tracked in _standaloneWindows before the blocking ShowDialog
                    // and untracked on Closed.
                    view = new UpdateDialogView {DataContext = viewModel};

                    view.Closed += (o, e) =>
                    {
                        _standaloneWindows.Remove(view);
                    };
                    _standaloneWindows.Add(view);
                    view.ShowDialog();
                }
            });
        }

        protected override bool CanShowNotifications()
        {
            // Notifications are allowed only when the ShowNotifications setting is on.
            return _settingsProvider.Settings.ShowNotifications;
        }

        public void ShowBaloon(string title, string message, BalloonIcon icon)
        {
            _balloonNotificationService.ShowBaloon(title, message, icon);
        }
        public void ShowConnectionErrorDialog(MainViewModelBase mainViewModel)
        {
            OnUiThreadAsync(() =>
            {
                // The search covers all application windows. An open connection-error view is
                // activated; otherwise a new modal one bound to mainViewModel is shown. It is not
                // tracked in either list.
                var instance = Application.Current.Windows.OfType<ConnectionErrorView>().FirstOrDefault();
                if (instance != null)
                {
                    instance.Activate();
                }
                else
                {
                    new ConnectionErrorView { DataContext = mainViewModel }.ShowDialog();
                }
            });
        }

        public void SetLastPipeCommand(string lastPipeCommand)
        {
            OnUiThreadAsync(() =>
            {
                // The first open window whose DataContext is a MainViewModelBase receives the
                // command. If there is none, the value is dropped without error.
                var vm = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.DataContext is MainViewModelBase)
                    ?.DataContext as MainViewModelBase;
                if (vm != null)
                {
                    vm.LastPipeCommand = lastPipeCommand;
                }
            });
        }

        /// <summary>
        /// The filter's lambda asks the context wrapper for the repository each time it is invoked.
        /// The view-model context is resolved separately from the wrapper.
        /// </summary>
        private ObjectsExplorerViewModel CreateObjectsExplorerViewModel(Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, string okButtonText)
        {
            var context = _viewModelFactory.Create<IContextWrapper>();
            var filter = new ListViewTypeFilter(() => context.GetRepository());

            return new ObjectsExplorerViewModel(_viewModelFactory.Create<IViewModelContext>(), new ObjectsViewProperties(filter), okButtonText, canOkFunc, _settingsProvider);
        }

        /// <summary>
        /// Each call resolves a fresh view-model context and multi-select manager from the factory
        /// for the new explorer.
        /// </summary>
        private TasksExplorerViewModel CreateTasksExplorerViewModel(Func<IEnumerable<IObject>, bool> canOkFunc)
        {
            var viewModelContext = _viewModelFactory.Create<IViewModelContext>();
            var multiSelectManager = _viewModelFactory.Create<IMultiSelectManager>();

            return new TasksExplorerViewModel(viewModelContext, multiSelectManager, canOkFunc);
        }
    }
}
