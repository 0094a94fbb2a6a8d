using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Xps.Compare;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.Client.Controls.ObjContextMenu
{
    /// <summary>
    /// What the objects' context menu reads from the view model it is built for: the selection,
    /// the commands its items run and the checks that decide which items are shown.
    /// </summary>
    public interface IContextMenuModel : Welletec.Pilot.Client.Tasks.TaskTemplates.ITaskTemplateViewModel
    {
        INodeViewModel[] SelectedNodes { get; }
        /// <summary>
        /// False when the menu is built for the open folder itself rather than for items in it.
        /// </summary>
        bool IsSubItemsVisible { get; }
        ClientFeatures ClientFeatures { get; }
        IReportsProvider ReportsProvider { get; }
        OpenFileCommandContainer OpenFileCommandContainer { get; }
        /// <summary>
        /// Null where the view offers no comparison.
        /// </summary>
        CompareWithContainer CompareWithContainer { get; }

        ICommand CreateNodeCommand { get; }
        ICommand SortCommand { get; }
        ICommand CopyCommand { get; }
        ICommand CutCommand { get; }
        ICommand PasteCommand { get; }
        ICommand PasteAsShortcutCommand { get; }
        ICommand DeleteCommand { get; }
        ICommand CopyIdCommand { get; }
        ICommand CopyFilePathCommand { get; }
        ICommand NavigateCommand { get; }
        ICommand ShowPropertiesCommand { get; }
        ICommand ShowSharingSettingsCommand { get; }
        ICommand ShowMountedFilesCommand { get; }
        ICommand ShowSourceFileCommand { get; }
        /// <summary>
        /// Its parameter is the SourceItemKind to link.
        /// </summary>
        ICommand UpdateSourceFileCommand { get; }
        ICommand SaveFileCommand { get; }
        ICommand SaveDocumentCommand { get; }
        ICommand SaveAsImageCommand { get; }
        ICommand SaveProjectCommand { get; }
        ICommand ImportProjectCommand { get; }
        ICommand SendByEmailCommand { get; }
        ICommand SendToDocumentMergerCommand { get; }
        ICommand BatchPrintingSelectedElementsCommand { get; }
        ICommand UpdateBarcodeLabelsCommand { get; }
        ICommand BuildReportCommand { get; }
        ICommand FreezeCommand { get; }
        ICommand UnfreezeCommand { get; }
        ICommand SubscribeToChangesCommand { get; }
        ICommand UnsubscribeToChangesCommand { get; }
        ICommand AddToFavoritesCommand { get; }
        ICommand DeleteFromFavoritesCommand { get; }
        ICommand CreateObjectChatCommand { get; }
        ICommand AttachToSimpleTaskCommand { get; }
        ICommand AttachToWorkflowCommand { get; }
        ICommand AttachToTemplateCommand { get; }
        ICommand RestoreToOriginalLocationCommand { get; }
        bool CanRestoreToOriginalLocation();
        ICommand DiscardSentCommand { get; }
        ICommand RegisterCommand { get; }

        bool IsEnterprise();
        bool IsBim();
        bool IsEcm();
        bool IsTypeVisible(INType type);
        bool IsSmartFolder(INodeViewModel[] selectedNodes);
        bool IsInProjectContext(INodeViewModel[] selectedNodes);
        /// <summary>
        /// Null when the selection has no link to a source file or folder yet.
        /// </summary>
        SourceItemKind? GetSourceFileLinkKind(INodeViewModel[] selectedNodes);
        bool CanShowSourceFile(INodeViewModel[] selectedNodes);
        bool CanShowMountedFiles(INodeViewModel[] selectedNodes, bool isSubItemsVisible);
        bool CanShowCopyMenu();
        bool CanShowCutMenu();
        bool CanShowPasteMenu();
        bool CanShowPasteAsShortcutMenu();
        bool CanShowDeleteMenu();
        bool CanShowCopyObjectIdMenu();
        bool CanShowCopyFilePathMenu();
        bool CanShowFreeze();
        bool CanShowUnfreeze();
        bool CanSaveDocument();
        bool CanNavigate();
        bool CanImportProject();
        bool CanBatchPrinting();
        bool CanUpdateBarcodeLabels();
    }
}
