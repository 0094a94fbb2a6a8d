/*
 * Defines the model behind a context menu for document files. It exposes the storage item and
 * selected file nodes that the actions apply to, one ICommand per menu action, and bool methods a
 * menu builder can call to decide which entries to show. Most commands have a matching visibility
 * method; AddSourceFileCommand, RemoveSourceFileCommand and OpenFileCommandContainer have none.
 * The extensions observer, storage and DocumentFilesUsage are exposed on the same model.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.Common;
using System.Windows.Input;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.Controls.FilesContextMenu
{
    public interface IDocumentFilesContextMenuModel
    {
        IObject StorageItem { get; }
        /// <summary>
        /// An array of the selected file nodes, so commands and visibility checks may see several
        /// nodes at once, or none.
        /// </summary>
        DocumentFileNodeViewModel[] SelectedNodes { get; }
        bool IsMounted { get; }

        ICommand StateCommand { get; }
        ICommand UnlockCommand { get; }
        ICommand GetLatestVersionCommand { get; }
        ICommand CommitCommand { get; }
        ICommand DiscardCommand { get; }
        ICommand RevertCommand { get; }
        ICommand DownloadCommand { get; }
        ICommand SharingSettingsCommand { get; }
        ICommand ShowHistoryCommand { get; }
        ICommand SubscribeCommand { get; }
        ICommand UnsubscribeCommand { get; }
        ICommand FreezeCommand { get; }
        ICommand UnfreezeCommand { get; }
        ICommand LockCommand { get; }
        ICommand CopyLinkCommand { get; }
        ICommand ShowPropertiesDialogCommand { get; }
        ICommand ShowChatCommand { get; }
        ICommand PublishAndCommitCommand { get; }
        ICommand AppendPublishAndCommitCommand { get; }
        ICommand AddSourceFileCommand { get; }
        ICommand RemoveSourceFileCommand { get; }
        /// <summary>
        /// Opening files is exposed as a container type rather than as a single ICommand.
        /// </summary>
        OpenFileCommandContainer OpenFileCommandContainer { get; }
        ICommand CopyFileCommand { get; }
        ICommand PasteFileCommand { get; }
        ICommand CutFileCommand { get; }

        /// <summary>
        /// The visibility checks are methods rather than properties, so each call can evaluate the
        /// current selection and state again.
        /// </summary>
        bool StateVisible();
        bool UnlockVisible();
        bool GetLatestVersionVisible();
        bool CommitVisible();
        bool DiscardVisible();
        bool RevertVisible();
        bool DownloadVisible();
        bool ShareSettingsVisible();
        bool ShowHistoryVisible();
        bool SubscribeVisible();
        bool UnsubscribeVisible();
        bool FreezeVisible();
        bool UnfreezeVisible();
        bool LockVisible();
        bool PublishAndCommitVisible();
        bool AppendPublishAndCommitVisible();
        bool ShowChatDialogVisible();
        bool ShowPropertiesDialog();
        bool CopyLinkVisible();
        bool CopyFileVisble();
        bool PasteFileVisible();
        bool CutFileVisible();
        IExtensionsObserver ExtensionsObserver { get; }
        IPilotStorage PilotStorage { get; }
        DocumentFilesUsage DocumentFilesUsage { get; }
    }
}
