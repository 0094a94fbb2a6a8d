using Welletec.Pilot.Controls;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// The converter's dialogs: the server folder picker.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// path sets the starting folder and returns the folder picked.
        /// </summary>
        bool? ShowServerFolderPickerDialog(IRemoteFileSystem remoteFileSystem, string hintMessage, string title, bool showNetwork, ref string path);
    }
}
