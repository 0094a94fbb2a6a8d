/*
 * Shows a modal remote file-system browser in folder-picker mode so the user can choose a server
 * folder, and hands the chosen folder's path back through the ref parameter.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Theme.Tools;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;
using DialogServiceBase = Welletec.Pilot.Client.DialogServiceBase;

namespace Welletec.Pilot.Converter
{
    class DialogService : DialogServiceBase, IDialogService
    {
        public DialogService(IContextThreadDispatcher dispatcher) : base(dispatcher)
        {
        }

        public bool? ShowServerFolderPickerDialog(IRemoteFileSystem remoteFileSystem, string hintMessage, string title, bool showNetwork, ref string path)
        {
            var window = new RemoteFileSystemBrowser();
            window.SetParentWindow(LayoutHelper.GetOwnerWindow());
            
            // A null or empty path leaves the browser at its own starting location.
            if (!string.IsNullOrEmpty(path))
            {
                window.PathToShow = path;
            }

            var model = new RemoteFileSystemBrowserViewModel(RemoteFileSystemBrowserMode.FolderPicker,
                remoteFileSystem,
                this,
                showNetwork,
                false);
            var fileExtension = SpecialDirectoryProvider.DatabaseFileExtension;
            model.FileExtension = fileExtension;
            window.Title = title;
            model.HintMessage = hintMessage;
            window.ViewModel = model;
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                // This runs even when the dialog is cancelled or throws, so path is always
                // overwritten. It becomes null when no node is selected, and it holds the selected
                // node's path even on cancel.
                path = model.SelectedNodeWrapper?.Node.Path;
            }
        }
    }
}
