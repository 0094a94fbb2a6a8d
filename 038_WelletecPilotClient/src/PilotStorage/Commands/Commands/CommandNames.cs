/*
 * Holds the string names of the storage commands in one place. Static readonly fields are read at
 * run time, so code in other assemblies picks up a changed value without being rebuilt, unlike
 * const.
 */
namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal static class CommandNames
    {
        public static readonly string Commit = "mniCommitCommand";
        public static readonly string Discard = "mniDiscardCommand";
        public static readonly string Download = "mniDownloadCommand";
        public static readonly string GetLatestVersion = "mniGetLatestVersionCommand";
        public static readonly string Revert = "mniRevertCommand";
        public static readonly string SharingSettings = "mniSharingSettingsCommand";
        public static readonly string ShowDocument = "mniShowDocumentCommand";
        public static readonly string ShowHistory = "mniShowHistoryCommand";
        public static readonly string ShowProjectsExplorer = "mniShowProjectsExplorerCommand";
        public static readonly string ShowRecycleBin = "mniShowRecycleBinCommand";
        /// <summary>
        /// The field name and its value match character for character, so callers should use this
        /// field rather than retype the string.
        /// </summary>
        public static readonly string Subsribe = "mniSubsribeCommand";
        public static readonly string Unsubscribe = "mniUnsubscribeCommand";
        public static readonly string Unmount = "mniUnmountCommand";
        public static readonly string BuildContextMenu = "mniBuildContextMenuCommand";
        public static readonly string DescriptionNonInteractive = "mniDescriptionNonInteractive";
    }
}
