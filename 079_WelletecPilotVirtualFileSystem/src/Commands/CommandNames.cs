/*
 * Holds the menu-item name strings that commands report through CommandName, and every value
 * starts with the "mni" prefix. The fields are static readonly rather than const, so callers read
 * the values at run time instead of compiling copies into their own code. A command ties its menu
 * entry to one of these values by returning it from CommandName. Commands that return null or an
 * empty string, such as the garbage-collection and context-menu commands, do not use this table.
 */
namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal static class CommandNames
    {
        /// <summary>
        /// Returned by CommitCommand as its CommandName; the other Commit variants below are
        /// separate entries.
        /// </summary>
        public static readonly string Commit = "mniCommitCommand";
        public static readonly string CommitAndPublish = "mniCommitAndPublishCommand";
        public static readonly string CommitAndAppendPublish = "mniCommitAndAppendPublishCommand";
        public static readonly string UpdateFilesAttributes = "mniUpdateFilesAttributes";
        public static readonly string Discard = "mniDiscardCommand";
        public static readonly string Download = "mniDownloadCommand";
        public static readonly string GetLatestVersion = "mniGetLatestVersionCommand";
        public static readonly string Revert = "mniRevertCommand";
        public static readonly string SharingSettings = "mniSharingSettingsCommand";
        public static readonly string ShowDocument = "mniShowDocumentCommand";
        public static readonly string ShowHistory = "mniShowHistoryCommand";
        public static readonly string ShowProjectsExplorer = "mniShowProjectsExplorerCommand";
        public static readonly string ShowProperties = "mniShowPropertiesCommand";
        public static readonly string ShowRecycleBin = "mniShowRecycleBinCommand";
        public static readonly string Subscribe = "mniSubsribeCommand";
        public static readonly string Unsubscribe = "mniUnsubscribeCommand";
        public static readonly string Unmount = "mniUnmountCommand";
        /// <summary>
        /// BuildContextMenuCommand reports string.Empty as its CommandName, so it does not return
        /// this value.
        /// </summary>
        public static readonly string BuildContextMenu = "mniBuildContextMenuCommand";
        /// <summary>
        /// Used by DescriptionNonInteractive, whose item is never enabled and only shows a state
        /// caption.
        /// </summary>
        public static readonly string DescriptionNonInteractive = "mniDescriptionNonInteractive";
        public static readonly string Lock = "mniLockCommand";
        public static readonly string Unlock = "mniUnlockCommand";
        public static readonly string AttachTo = "mniAttachToCommand";
        public static readonly string AttachToTask = "mniAttachToTaskCommand";
        public static readonly string AttachToTaskFromTemplate = "mniAttachToTaskFromTemplateCommand";
        public static readonly string AttachToReviewTask = "mniAttachToReviewTaskCommand";
        public static readonly string CopyLink = "mniCopyLinkCommand";
        public static readonly string Freeze = "mniFreezeCommand";
        public static readonly string Unfreeze = "mniUnfreezeCommand";
        public static readonly string Publish = "mniPublishCommand";
        public static readonly string AppendPublish = "mniAppendPublishCommand";
        public static readonly string ShowChat = "mniShowChatCommand";
        public static readonly string AttachToTaskSubMenu = "mniAttachToTaskSubMenuCommand";
        public static readonly string AttachToWorkflowSubMenu = "mniAttachToWorkflowSubMenuCommand";
        public static readonly string ShowConnectionSettingsCommand = "mniShowConnectionSettingsCommand";
    }
}
