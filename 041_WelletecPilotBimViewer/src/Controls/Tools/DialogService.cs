/*
 * Opens the viewer's modal dialogs and file and folder pickers, parenting each one to the owner
 * window that LayoutHelper returns. Document selection, directory picking and element navigation
 * are passed on to the injected Pilot dialog service and tab service provider. Most WPF dialogs
 * pair a new view model with a view, show it modally, and return the nullable ShowDialog result,
 * the selected objects or the chosen paths. The source file and folder pickers share a loop:
 * restore a remembered path through the settings serializer, open in the repository's storage
 * path, warn and repeat until the pick lies under that path, then save the picked location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using System.Drawing;
using System.IO;
using Welletec.Pilot.BimViewer.Controls.Dialogs;
using Welletec.Pilot.BimViewer.Dialogs;
using Welletec.Pilot.BimViewer.ViewModel.BimObjectVersions;
using Welletec.Pilot.BimViewer.Viewer.RenderView.Options;
using Welletec.Pilot.BimViewer.Viewer.RenderView.ScreenShots;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.BimViewer.Viewer.Versions.CompareDialog;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Microsoft.Win32;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    class DialogService : IDialogService
    {
        private const int MIN_WINDOW_WIDTH = 400;
        private const int MIN_WINDOW_HEIGHT = 500;
        private const int DEFAULT_WINDOW_WIDTH = 850;
        private const int DEFAULT_WINDOW_HEIGHT = 600;
        
        private IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Built on first read from the current WPF Application's dispatcher and reused after that,
        /// so the first read must happen when that application object is available.
        /// </summary>
        public IContextThreadDispatcher Dispatcher => _dispatcher ??
            (_dispatcher = new ContextDispatcher(Application.Current.Dispatcher));

        public IOperationTimer NewTimer(TimeSpan interval)
        {
            return new OperationTimer(interval);
        }
        
        private readonly ITabServiceProvider _tabServiceProvider;
        
        /// <summary>
        /// The Pilot dialog service backs the document selectors and the directory picker, and the
        /// tab service provider backs both ShowElement overloads.
        /// </summary>
        public DialogService(IPilotDialogService pilotDialogService, ISettingsSerializer settingsSerializer, ITabServiceProvider tabServiceProvider)
        {
            PilotDialogService = pilotDialogService;
            SettingsSerializer = settingsSerializer;
            _tabServiceProvider = tabServiceProvider;
        }
        
        public IPilotDialogService PilotDialogService { get; }
        public ISettingsSerializer SettingsSerializer { get; }

        /// <summary>
        /// The view model receives the requested tab index before the view is bound to it. The
        /// window sizes itself to its content and cannot be resized.
        /// </summary>
        public void ShowViewerSettings(IRenderSettingsManager renderSettingsManager, int selectedTabIndex)
        {
            var viewModel = new ViewerOptionsViewModel(renderSettingsManager) { SelectedTabIndex = selectedTabIndex };
            var content = new ViewerOptionsView { DataContext = viewModel };

            var window = new DialogWindow
            {
                Title = Properties.Resources.ViewerOptions,
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                DataContext = viewModel,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Gives UI automation a fixed identifier for finding this dialog.
            AutomationProperties.SetAutomationId(window, "BimViewerOptionsDialog");
            window.SetParentWindow(LayoutHelper.GetOwnerWindow());
            window.ShowDialog();
        }

        public List<IDataObject> ShowOpenProjectDialog(IEnumerable<int> objectTypeIds, string caption, string okButtonCaption)
        {
            // The Pilot selector takes its parent as a native window handle, so the owner WPF
            // window is wrapped to get its HWND. ToList copies the selection into a new list.
            var interopWindow = new WindowInteropHelper(LayoutHelper.GetOwnerWindow());
            var options = PilotDialogService.NewOptions()
                .WithParentWindow(interopWindow.Handle)
                .WithCaption(caption)
                .WithOkButtonCaption(okButtonCaption);
            return PilotDialogService.ShowDocumentsSelectorByObjectTypeDialog(objectTypeIds, options).ToList();
        }

        public List<IDataObject> ShowDocumentsSelectorDialog(string caption, string okButtonCaption)
        {
            var interopWindow = new WindowInteropHelper(LayoutHelper.GetOwnerWindow());
            var options = PilotDialogService.NewOptions()
                .WithParentWindow(interopWindow.Handle)
                .WithCaption(caption)
                .WithOkButtonCaption(okButtonCaption);
            return PilotDialogService.ShowDocumentsSelectorDialog(options).ToList();
        }

        /// <summary>
        /// Same as the overload above, but checking is enabled and the selector opens already
        /// navigated to the given root object.
        /// </summary>
        public List<IDataObject> ShowDocumentsSelectorDialog(string caption, string okButtonCaption, Guid root)
        {
            var interopWindow = new WindowInteropHelper(LayoutHelper.GetOwnerWindow());
            var options = PilotDialogService.NewOptions()
                .WithParentWindow(interopWindow.Handle)
                .WithCaption(caption)
                .WithAllowChecking(true)
                .WithOkButtonCaption(okButtonCaption);
            return PilotDialogService.ShowDocumentsSelectorDialogAndNavigate(root, options).ToList();
        }

        /// <summary>
        /// The screenshot options view model receives both the capture delegate and this service
        /// instance. The window has a fixed size of 500 by 250 and is centered on the screen.
        /// </summary>
        public void MakeScreenShot(Func<int, int, Bitmap> makeScreenShotDelegate)
        {
            var viewModel = new ScreenShotOptionsViewModel(makeScreenShotDelegate, this);
            var content = new ScreenShotOptionsView { DataContext = viewModel };

            var window = new DialogWindow
            {
                Content = content,
                Width = 500,
                Height = 250,
                DataContext = viewModel,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            window.SetParentWindow(LayoutHelper.GetOwnerWindow());
            window.ShowDialog();
        }

        /// <summary>
        /// Reads the part id, part name and UTC date from the currently selected version, so
        /// SelectedVersion must be set before the call. The versions offered for comparison are
        /// those the content returns for that part id.
        /// </summary>
        public void ShowVersionCompareDialog(ObjectsVersionsViewModelBase content, IComparer comparer)
        {
            var selectedVersionInfo = content.SelectedVersion.ModelPartId;
            var partName = content.SelectedVersion.ModelPartName;
            var modified = content.SelectedVersion.DateUtc;
            var versions = content.GetVersionsToCompare(selectedVersionInfo);
            // The compare view model is disposed only after the modal dialog closes, so it stays
            // alive for the whole time the dialog is shown.
            using (var versionCompareVieModel = new ObjectsVersionsCompareViewModel(selectedVersionInfo,
                partName, modified, versions))
            {
                var dialogViewModel = new VersionCompareDialogViewModel(versionCompareVieModel, comparer);
                var dialogContent = new VersionCompareDialogView
                {
                    Title = Properties.Resources.VersionsToCompareHeader,
                    MinWidth = 1000,
                    MinHeight = 600,
                    Width = 1000,
                    Height = 600,
                    DataContext = dialogViewModel,
                    ResizeMode = ResizeMode.CanResizeWithGrip,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };

                dialogContent.SetParentWindow(LayoutHelper.GetOwnerWindow());
                dialogContent.ShowDialog();
            }
        }

        /// <summary>
        /// The view model gets this service so it can open further dialogs. The method returns null
        /// unless the dialog is confirmed, so callers must treat null (cancelled) differently from
        /// an empty list (confirmed with nothing chosen).
        /// </summary>
        public List<IDataObject> ShowSearchSetSelectionDialog(IObjectsRepository repository, Guid dataObject)
        {
            var viewModel = new SearchSetSelectionDialogViewModel(repository, dataObject, this);

            var window = new SearchSetSelectionDialog
            {
                Title = Properties.Resources.SearchSetSelectionDialogCaption,
                MinWidth = 300,
                MinHeight = 400,
                Width = 500,
                Height = 600,
                DataContext = viewModel,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            window.SetParentWindow(LayoutHelper.GetOwnerWindow());
            var selected = window.ShowDialog() == true;
            return selected
                ? viewModel.SelectionSetsSelected
                : null;
        }

        /// <summary>
        /// FilterIndex is 1-based, so the second entry of the filter string is preselected. The
        /// filter string must therefore contain at least two entries for that to take effect.
        /// </summary>
        public bool SaveFileRequest(string filter, out string filename)
        {
            var dlg = new SaveFileDialog
            {
                Filter = filter,
                FilterIndex = 2,
                RestoreDirectory = true
            };

            var result = dlg.ShowDialog() == true;
            // The file name is assigned even when the dialog is cancelled, so callers must check
            // the return value before using it.
            filename = dlg.FileName;
            return result;
        }

        /// <summary>
        /// Yes/No message box with captions taken from resources. A missing title falls back to the
        /// default delete-confirmation title. The result is returned unchanged: true, false, or
        /// null when the dialog closes without a choice.
        /// </summary>
        public bool? AskDeleteConfirmation(string message, string title = null)
        {
            var viewModel = new MessageBoxViewModel(message, MessageBoxButton.YesNo,
                Properties.Resources.DeleteString, null, Properties.Resources.NotDeleteString);

            var dialog = new BimDialogWindow
            {
                Content = viewModel,
                Title = title ?? Properties.Resources.DeleteConfirmationTitle,
                Width = 500,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            dialog.SetParentWindow(LayoutHelper.GetOwnerWindow());
            return dialog.ShowDialog();
        }

        /// <summary>
        /// Выделяет в дереве объектов папку или документ с указанным guid-ом.
        /// Элемент должен находиться в подключеных проектах.
        /// </summary>
        public void ShowElement(Guid elementId)
        {
            _tabServiceProvider.ShowElement(elementId);
        }

        /// <summary>
        /// Passes DateTime.MinValue as the second argument, together with the parameters, to the
        /// tab service provider.
        /// </summary>
        public void ShowElement(Guid elementId, Dictionary<string, string> parameters)
        {
            _tabServiceProvider.ShowElement(elementId, DateTime.MinValue, parameters);
        }

        /// <summary>
        /// A single-button message box that blocks until it is closed. The source pickers use it
        /// for their location warning before asking again.
        /// </summary>
        public void ShowInfo(string message, string title)
        {
            var viewModel = new MessageBoxViewModel(message, MessageBoxButton.OK, null, null, null);
            var dialog = new BimDialogWindow
            {
                Content = viewModel,
                Title = title,
                Width = 500,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            dialog.SetParentWindow(LayoutHelper.GetOwnerWindow());
            dialog.ShowDialog();
        }

        /// <summary>
        /// Loops until every picked file lies under the repository's storage path. On cancel it
        /// returns the paths the dialog reported. After a valid pick, the folder of the first file
        /// is remembered under settingsSerializationId.
        /// </summary>
        public List<string> ShowSelectSourceFileDialog(IObjectsRepository repository, string title, bool allowMultiSelect, string settingsSerializationId, string initialDirectory, string filter = null)
        {
            bool isInPilotDirectory;
            List<string> paths;
            var pathSerialization = new BimStoragePathSerialization(settingsSerializationId);

            do
            {
                // Without a serialization id nothing is restored, so pathSerialization.Path stays
                // at the value the constructor gave it.
                if (!string.IsNullOrEmpty(settingsSerializationId))
                {
                    SettingsSerializer.Restore(pathSerialization);
                }

                var pilotStoragePath = repository.GetStoragePath();
                // An explicit initialDirectory wins over the restored path, and both are combined
                // with the storage path. Example: with storage "P:\" and a restored path
                // "Proj\Models", the dialog opens at "P:\Proj\Models". On a retry,
                // initialDirectory is already absolute and Path.Combine returns a rooted second
                // argument unchanged, so the same folder opens again.
                initialDirectory = string.IsNullOrEmpty(initialDirectory)
                    ? (string.IsNullOrEmpty(pathSerialization.Path)
                        ? pilotStoragePath
                        : Path.Combine(pilotStoragePath, pathSerialization.Path))
                    : Path.Combine(pilotStoragePath, initialDirectory);

                // A stale or missing remembered folder falls back to the storage root rather than
                // being passed to the dialog.
                if (!Directory.Exists(initialDirectory))
                {
                    initialDirectory = pilotStoragePath;
                }

                var result = ShowOpenFileDialog(title, filter, allowMultiSelect, initialDirectory, out paths);
                // A cancelled or closed dialog ends the loop at once, with no check and no save.
                if (result != true)
                {
                    return paths;
                }

                // All returns true for an empty list, which leaves the loop with mainPath null,
                // and the save step is then skipped.
                isInPilotDirectory = paths.All(x => x.StartsWith(pilotStoragePath));
                // The volume label is used in the warning only when the storage path is itself a
                // drive root such as "P:\". Otherwise the warning shows the raw path.
                var pilotDrive = DriveInfo.GetDrives().FirstOrDefault(x => x.Name == pilotStoragePath);
                if (!isInPilotDirectory)
                {
                    ShowInfo(string.Format(Properties.Resources.SourceFileShouldBeLocatedOnPilotStorageWarning,
                        pilotDrive?.VolumeLabel ?? pilotStoragePath), Properties.Resources.UnableToSelectTheSourceFile);
                }
            }
            while (!isInPilotDirectory);

            // Only the first file's folder is stored, with the drive root stripped. Example:
            // "P:\Proj\Models\a.ifc" gives "Proj\Models\a.ifc", and GetDirectoryName turns that
            // into "Proj\Models".
            var mainPath = paths.FirstOrDefault();
            if (mainPath != null && !string.IsNullOrEmpty(settingsSerializationId))
            {
                pathSerialization.Path = Path.GetDirectoryName(mainPath.Substring(Path.GetPathRoot(mainPath).Length));
                SettingsSerializer.Save(pathSerialization);
            }
            
            return paths;
        }

        /// <summary>
        /// Static helper, so it can be used without a service instance. It returns the dialog's
        /// nullable result and always fills filePaths.
        /// </summary>
        public static bool? ShowOpenFileDialog(string title, string filter, bool multiSelect, string initialDirectory, out List<string> filePaths)
        {
            var dialog = new OpenFileDialog { Multiselect = multiSelect, Title = title };
            if (filter != null)
            {
                dialog.Filter = filter;
            }

            // A missing folder is simply not set, leaving the dialog's own default folder. An
            // existing one is normalized to a full path first.
            if (initialDirectory != null && Directory.Exists(initialDirectory))
            {
                var fullPath = Path.GetFullPath(initialDirectory);
                dialog.InitialDirectory = fullPath;
            }

            // The finally block assigns the out list after ShowDialog, including when ShowDialog
            // throws. The list holds the dialog's FileNames at that moment.
            try
            {
                bool? result = null;
                LayoutHelper.DoSuppressEvents(() => result = dialog.ShowDialog(LayoutHelper.GetOwnerWindow()));
                return result;
            }
            finally
            {
                filePaths = dialog.FileNames.ToList();
            }
        }

        /// <summary>
        /// Same retry loop as the file picker, with two differences. It returns null on cancel, and
        /// it saves the path inside the loop only once the pick is valid.
        /// </summary>
        public string ShowSelectSourceFolderDialog(IObjectsRepository repository, string title, string settingsSerializationId, string initialDirectory)
        {
            bool isInPilotDirectory;
            string path;
            var pathSerialization = new BimStoragePathSerialization(settingsSerializationId);

            do
            {
                if (!string.IsNullOrEmpty(settingsSerializationId))
                {
                    SettingsSerializer.Restore(pathSerialization);
                }

                var pilotStoragePath = repository.GetStoragePath();
                initialDirectory = string.IsNullOrEmpty(initialDirectory)
                    ? (string.IsNullOrEmpty(pathSerialization.Path)
                        ? pilotStoragePath
                        : Path.Combine(pilotStoragePath, pathSerialization.Path))
                    : Path.Combine(pilotStoragePath, initialDirectory);

                if (!Directory.Exists(initialDirectory))
                {
                    initialDirectory = pilotStoragePath;
                }

                var result = ShowOpenDirectoryDialog(title, initialDirectory, out path);
                if (result != true)
                {
                    return null;
                }

                isInPilotDirectory = path.StartsWith(pilotStoragePath);
                var pilotDrive = DriveInfo.GetDrives().FirstOrDefault(x => x.Name == pilotStoragePath);
                if (!isInPilotDirectory)
                {
                    ShowInfo(string.Format(Properties.Resources.SourceFolderShouldBeLocatedOnPilotStorageWarning,
                        pilotDrive?.VolumeLabel ?? pilotStoragePath), Properties.Resources.UnableToSelectTheSourceFolder);
                }
                else if (!string.IsNullOrEmpty(settingsSerializationId))
                {
                    // The folder itself is stored with its drive root removed. Example:
                    // "P:\Proj\Models" is saved as "Proj\Models" and combined with the storage
                    // path on the next restore.
                    pathSerialization.Path = path.Substring(Path.GetPathRoot(path).Length);
                    SettingsSerializer.Save(pathSerialization);
                }
            }
            while (!isInPilotDirectory);

            return path;
        }

        /// <summary>
        /// The view model is initialized before the dialog is bound to it. This dialog sets Owner
        /// directly instead of using SetParentWindow.
        /// </summary>
        public void ShowEditCompareAppearanceDialog(EditCompareAppearanceDialogViewModel viewModel, string title)
        {
            viewModel.Init();

            new EditCompareAppearanceDialog()
            {
                Owner = LayoutHelper.GetOwnerWindow(),
                DataContext = viewModel,
                Title = title
            }.ShowDialog();
        }

        /// <summary>
        /// Passes straight through to the Pilot dialog service, which fills directory and returns
        /// the dialog result.
        /// </summary>
        public bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory)
        {
            return PilotDialogService.ShowOpenDirectoryDialog(description, currentDir, out directory);
        }
    }
}
