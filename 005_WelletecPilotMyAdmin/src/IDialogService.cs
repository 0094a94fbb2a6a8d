using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// MyAdmin's dialogs and message boxes, as its view models call them.
    /// </summary>
    public interface IDialogService
    {
        void ShowError(string message);

        /// <summary>
        /// Shows a view in a dialog of that title, resizable or not, with OK and Cancel when asked:
        /// true when the dialog was accepted.
        /// </summary>
        bool? ShowDialog(string title, object view, bool isResizable, bool showOkCancel);

        /// <summary>
        /// Shows the view of the view model (the user states list) in a dialog window.
        /// </summary>
        bool? ShowDialog(object viewModel);

        /// <summary>
        /// Lets the administrator pick a local file of the filter's kinds: true and its path, else
        /// the pick is cancelled.
        /// </summary>
        bool? ShowOpenFileDialog(string filter, out string fileName);

        /// <summary>
        /// Lets the administrator check organisation units of the database (options: the picker's
        /// PositionDialogOption): true and the nodes checked, else the pick is cancelled.
        /// </summary>
        bool? ShowOrganisationUnitsPickerDialog(IDatabaseContext databaseContext, out IEnumerable<object> orgStructureItems, object options);
        /// <summary>
        /// Asks whether to delete what the message names: true for yes, false for no.
        /// </summary>
        bool? AskDeleteConfirmation(string message);

        /// <summary>
        /// The UI thread, for work the view models post to it.
        /// </summary>
        IContextThreadDispatcher UiThreadDispatcher { get; }

        /// <summary>
        /// Lets the administrator pick a folder (or, with showFiles, a file) on the server, starting
        /// at path: true and the path and node picked, else the pick is cancelled.
        /// </summary>
        bool? ShowServerFolderPickerDialog(IRemoteFileSystem remoteFileSystem, string title, string header, bool showFiles,
            ref string path, out FileSystemNode node);
    }
}
