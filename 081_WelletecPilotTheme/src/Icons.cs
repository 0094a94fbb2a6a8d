/*
 * Exposes the icons and brushes defined in this resource dictionary as typed properties, so XAML
 * can bind to them by property name through the shared Instance. The constructor loads the
 * dictionary's resources. Each ImageSource property passes a fixed resource key to GetIcon, which
 * looks the key up once and keeps the result in a per-instance cache keyed by that string. Brush
 * properties skip that cache and read the dictionary on every access. Property names and keys
 * mostly match, but several properties use a different key, and some keys are shared, so those
 * properties return one and the same cached object.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.Theme
{
    public partial class Icons : ResourceDictionary
    {
        /// <summary>
        /// Created once by the static initializer, which runs the constructor and so loads the
        /// resources before any property can be read. The constructor is still public, so another
        /// new Icons() gets its own loaded dictionary and its own empty cache. Images taken from
        /// two instances are then different objects, even for the same key.
        /// </summary>
        public static Icons Instance { get; } = new Icons();

        // _icons необходим для кэширования иконок, иначе в случае привязки по имени через {Binding Source ...} будет возвращаться всегда новая иконка

        private readonly Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>();
        /// <summary>
        /// Returns the resource stored under name. It reads from the dictionary only on the first
        /// request for that key and from _icons afterwards. The key is the exact string the caller
        /// passes, so two properties that pass the same string, such as OpenFileIcon and
        /// OpenFolderIcon, share one entry and one object. Once a key is cached, later changes to
        /// that resource in the dictionary no longer reach callers of these properties.
        /// </summary>
        private ImageSource GetIcon(string name)
        {
            // A cached null counts as a hit: TryGetValue returns true and the null is handed back
            // without a second dictionary lookup.
            if (_icons.TryGetValue(name, out var image))
                return image;

            // The cast throws InvalidCastException when the key names a resource that is not an
            // ImageSource, for example a Brush. In that case nothing is cached, so the next read
            // repeats both the lookup and the exception. A null from the indexer passes the cast
            // and is stored below.
            var result = (ImageSource)this[name];
            // Indexer assignment rather than Add, so storing a key that is already present
            // overwrites the entry instead of throwing.
            _icons[name] = result;
            return result;
        }

        /// <summary>
        /// InitializeComponent loads the resources declared for this partial class. GetIcon and the
        /// brush getters depend on it having run, and the expression-bodied constructor runs it for
        /// every instance before any property can be read.
        /// </summary>
        public Icons() => InitializeComponent();

        /// <summary>
        /// Each icon getter forwards a literal key to GetIcon, and that string is the only link to
        /// the resource. Renaming a property leaves its key unchanged, while renaming a resource
        /// key needs the matching string here changed too.
        /// </summary>
        public ImageSource LeftCircledArrowIcon => GetIcon("LeftCircledArrowIcon");

        public ImageSource QuestionIcon => GetIcon("QuestionIcon");

        public ImageSource CutIcon => GetIcon("CutIcon");

        /// <summary>
        /// EmptyIcon also serves the obsolete GeometryAndTextModeIcon, so both return the one
        /// object cached under this key.
        /// </summary>
        public ImageSource EmptyIcon => GetIcon("EmptyIcon");

        public ImageSource CopyIcon => GetIcon("CopyIcon");

        public ImageSource ReplyIcon => GetIcon("ReplyIcon");

        public ImageSource CloneIcon => GetIcon("CloneIcon");

        public ImageSource ClonedFromIcon => GetIcon("ClonedFromIcon");

        public ImageSource ExportIcon => GetIcon("ExportIcon");

        public ImageSource UpdateBarcodeLabelsIcon => GetIcon("UpdateBarcodeLabelsIcon");

        public ImageSource CreateSignatureRequestIcon => GetIcon("CreateSignatureRequestIcon");

        public ImageSource OpenWithIcon => GetIcon("OpenWithIcon");

        public ImageSource SendIcon => GetIcon("SendIcon");

        public ImageSource SharingSettingsIcon => GetIcon("SharingSettingsIcon");

        public ImageSource ObjectCardIcon => GetIcon("ObjectCardIcon");

        public ImageSource ShowFilesOnDiskIcon => GetIcon("ShowFilesOnDiskIcon");

        public ImageSource EmojiIcon => GetIcon("EmojiIcon");

        public ImageSource ShowSourceFileIcon => GetIcon("ShowSourceFileIcon");

        public ImageSource SetSourceFileIcon => GetIcon("SetSourceFileIcon");

        public ImageSource AscSortIcon => GetIcon("AscSortIcon");

        public ImageSource SortIcon => GetIcon("SortIcon");

        public ImageSource GroupIcon => GetIcon("GroupIcon");

        public ImageSource TaskGroupIcon => GetIcon("TaskGroupIcon");

        public ImageSource PasteIcon => GetIcon("PasteIcon");

        public ImageSource PasteShortcutIcon => GetIcon("PasteShortcutIcon");

        public ImageSource ImportIcon => GetIcon("ImportIcon");

        public ImageSource AssignStateToVersionIcon => GetIcon("AssignStateToVersionIcon");

        public ImageSource BatchPrintingIcon => GetIcon("BatchPrintingIcon");

        public ImageSource CreateIcon => GetIcon("CreateIcon");

        public ImageSource CreateAnnotationIcon => GetIcon("CreateAnnotationIcon");

        public ImageSource CreateTaskIcon => GetIcon("CreateTaskIcon");

        public ImageSource CreateWorkflowIcon => GetIcon("CreateWorkflowIcon");

        public ImageSource CreateSubTaskIcon => GetIcon("CreateSubTaskIcon");

        public ImageSource CreateSubWorkflowIcon => GetIcon("CreateSubWorkflowIcon");

        public ImageSource StopIcon => GetIcon("StopIcon");

        public ImageSource PlayIcon => GetIcon("PlayIcon");

        public ImageSource DeleteIcon => GetIcon("DeleteIcon");

        public ImageSource UserProfileIcon => GetIcon("UserProfileIcon");

        public ImageSource ActiveViceIcon => GetIcon("ActiveViceIcon");

        public ImageSource PermanentViceIcon => GetIcon("PermanentViceIcon");

        public ImageSource UsersGroupIcon => GetIcon("UsersGroupIcon");

        public ImageSource PositionIcon => GetIcon("PositionIcon");

        public ImageSource DepartmentIcon => GetIcon("DepartmentIcon");

        public ImageSource AttributeOrgUnitIcon => GetIcon("AttributeOrgUnitIcon");

        public ImageSource BossIcon => GetIcon("BossIcon");

        public ImageSource AddIcon => GetIcon("AddIcon");

        public ImageSource AddToGroupIcon => GetIcon("AddToGroupIcon");

        public ImageSource RemoveIcon => GetIcon("RemoveIcon");

        public ImageSource SmallCloseIcon2 => GetIcon("SmallCloseIcon2");

        public ImageSource EditIcon => GetIcon("EditIcon");

        public ImageSource TaskTemplatesManagementIcon => GetIcon("TaskTemplatesManagementIcon");

        public ImageSource FileIcon => GetIcon("FileIcon");

        public ImageSource FolderIcon => GetIcon("FolderIcon");

        public ImageSource UpArrowIcon => GetIcon("UpArrowIcon");

        public ImageSource DownArrowIcon => GetIcon("DownArrowIcon");

        public ImageSource SaveIcon => GetIcon("SaveIcon");

        public ImageSource CheckIcon => GetIcon("CheckIcon");

        public ImageSource DocumentsIcon => GetIcon("DocumentsIcon");

        public ImageSource TasksIcon => GetIcon("TasksIcon");

        /// <summary>
        /// This key has no Icon suffix. Lookup is by the literal string, so it must match the
        /// resource key exactly.
        /// </summary>
        public ImageSource GoToTask => GetIcon("GoToTask");

        public ImageSource AgreementTaskIcon => GetIcon("AgreementTaskIcon");

        public ImageSource ReviewTaskIcon => GetIcon("ReviewTaskIcon");

        public ImageSource ReportsIcon => GetIcon("ReportsIcon");

        public ImageSource ChatsIcon => GetIcon("ChatsIcon");

        public ImageSource WorkingDaysCalendarIcon => GetIcon("WorkingDaysCalendarIcon");

        /// <summary>
        /// MessageIcon reads the ToolbarAnnotationsIcon resource, the same key as AnnotationIcon,
        /// so both properties return one shared cached image.
        /// </summary>
        public ImageSource MessageIcon => GetIcon("ToolbarAnnotationsIcon");

        public ImageSource AssignedIcon => GetIcon("AssignedIcon");

        public ImageSource InProgressIcon => GetIcon("InProgressIcon");

        public ImageSource MinusIcon => GetIcon("MinusIcon");

        public ImageSource PlusIcon => GetIcon("PlusIcon");

        public ImageSource RevokedIcon => GetIcon("RevokedIcon");

        public ImageSource CompletedIcon => GetIcon("CompletedIcon");

        public ImageSource OnValidationIcon => GetIcon("OnValidationIcon");

        public ImageSource AttachIcon => GetIcon("AttachIcon");

        public ImageSource HasAttachIcon => GetIcon("HasAttachIcon");

        public ImageSource LinkToIcon => GetIcon("LinkToIcon");

        public ImageSource GroupChatIcon => GetIcon("GroupChatIcon");

        public ImageSource PersonalChatIcon => GetIcon("PersonalChatIcon");

        public ImageSource LeaveChatIcon => GetIcon("LeaveChatIcon");

        public ImageSource NotSentMessageIcon => GetIcon("NotSentMessageIcon");

        public ImageSource UnreadMessageIcon => GetIcon("UnreadMessageIcon");

        public ImageSource ReadMessageIcon => GetIcon("ReadMessageIcon");

        public ImageSource ReadAllMessageIcon => GetIcon("ReadAllMessageIcon");

        public ImageSource SendMessageIcon => GetIcon("SendMessageIcon");

        public ImageSource AttachDocumentIcon => GetIcon("AttachDocumentIcon");

        public ImageSource AttachFileIcon => GetIcon("AttachFileIcon");

        public ImageSource AttachFolderIcon => GetIcon("AttachFolderIcon");

        public ImageSource SubscribeIcon => GetIcon("SubscribeIcon");

        public ImageSource UnsubscribeIcon => GetIcon("UnsubscribeIcon");

        public ImageSource ToolbarPrintIcon => GetIcon("ToolbarPrintIcon");

        public ImageSource ToolbarShowListViewIcon => GetIcon("ToolbarShowListViewIcon");

        public ImageSource ToolbarHideListViewIcon => GetIcon("ToolbarHideListViewIcon");

        /// <summary>
        /// The zoom and actual-size properties use keys that differ from their property names:
        /// ToolbarZoomIn, ToolbarZoomOut and ToolbarSetActualSizeIcon.
        /// </summary>
        public ImageSource ToolbarBtnZoomIn => GetIcon("ToolbarZoomIn");

        public ImageSource ToolbarBtnZoomOut => GetIcon("ToolbarZoomOut");

        public ImageSource ToolbarBtnSetActualSize => GetIcon("ToolbarSetActualSizeIcon");

        /// <summary>
        /// FitWidthIcon maps to ToolbarFitPageIcon, while FitHeightIcon maps to
        /// ToolbarFitPageHeightIcon. The width variant uses the key that carries no Width word.
        /// </summary>
        public ImageSource FitWidthIcon => GetIcon("ToolbarFitPageIcon");
        public ImageSource FitHeightIcon => GetIcon("ToolbarFitPageHeightIcon");

        public ImageSource AnnotationIcon => GetIcon("ToolbarAnnotationsIcon");
        /// <summary>
        /// OpenFileIcon, OpenFolderIcon and OpenIcon further down all pass OpenIcon. After the
        /// first read of any one of them, all three yield the same ImageSource instance.
        /// </summary>
        public ImageSource OpenFileIcon => GetIcon("OpenIcon");
        public ImageSource OpenFolderIcon => GetIcon("OpenIcon");
        /// <summary>
        /// The two full-screen keys differ in casing, Fullscreen versus FullScreen. Both the
        /// resource lookup and _icons compare string keys case-sensitively, so each string must
        /// match its resource exactly.
        /// </summary>
        public ImageSource FullScreenIcon => GetIcon("ToolbarFullscreenIcon");
        public ImageSource FullScreenExitIcon => GetIcon("ToolbarFullScreenExitIcon");

        /// <summary>
        /// The compare, line-marking and figure properties below pass their own names as keys, with
        /// no Icon suffix added.
        /// </summary>
        public ImageSource CompareMode => GetIcon("CompareMode");

        public ImageSource CompareModeAuto => GetIcon("CompareModeAuto");

        public ImageSource CompareBrowse => GetIcon("CompareBrowse");

        // ReSharper disable once InconsistentNaming
        public ImageSource WaintingIcon => GetIcon("WaitingIcon");

        public ImageSource LineNotMarked => GetIcon("LineNotMarked");

        public ImageSource LineBeginAndEndMarked => GetIcon("LineBeginAndEndMarked");

        public ImageSource LineBeginMarked => GetIcon("LineBeginMarked");

        public ImageSource LineEndMarked => GetIcon("LineEndMarked");

        public ImageSource TagCloudPencilLine => GetIcon("TagCloudPencilLine");

        public ImageSource SimplePencilLine => GetIcon("SimplePencilLine");

        public ImageSource EllipseFigure => GetIcon("EllipseFigure");

        public ImageSource RectangleFigure => GetIcon("RectangleFigure");

        public ImageSource TriangleFigure => GetIcon("TriangleFigure");

        /// <summary>
        /// LeftArrow and RightArrow read the keys LeftArrowIcon and RightArrowIcon, which are
        /// separate from LeftCircledArrowIcon at the top.
        /// </summary>
        public ImageSource LeftArrow => GetIcon("LeftArrowIcon");

        public ImageSource RightArrow => GetIcon("RightArrowIcon");

        public ImageSource LoupeIcon => GetIcon("LoupeIcon");

        public ImageSource RecycleBinIcon => GetIcon("RecycleBinIcon");

        /// <summary>
        /// Brushes are not cached in _icons. Each read indexes the dictionary again and casts to
        /// Brush, throwing InvalidCastException if the resource under IconNormal is of another
        /// type.
        /// </summary>
        public Brush IconNormalBrush => (Brush) this["IconNormal"];

        public ImageSource DraftSearchIcon => GetIcon("DraftSearchIcon");

        /// <summary>
        /// SecretIcon is served from the GlassesIcon key.
        /// </summary>
        public ImageSource SecretIcon => GetIcon("GlassesIcon");


        public ImageSource PublicIcon => GetIcon("PublicIcon");

        public ImageSource AccessLevelViewIcon => GetIcon("AccessLevelViewIcon");
        public ImageSource AccessLevelViewCreateIcon => GetIcon("AccessLevelViewCreateIcon");
        public ImageSource AccessLevelViewEditIcon => GetIcon("AccessLevelViewEditIcon");
        public ImageSource AccessLevelFullIcon => GetIcon("AccessLevelFullIcon");

        public ImageSource NotificationsTabIcon => GetIcon("NotificationsTabIcon");

        public ImageSource LockedFilesTabIcon => GetIcon("LockedFilesTabIcon");

        public ImageSource RejectedChangesTabIcon => GetIcon("RejectedChangesTabIcon");

        public ImageSource SyncingTabIcon => GetIcon("SyncingTabIcon");

        public ImageSource ModifiedFilesTabIcon => GetIcon("ModifiedFilesTabIcon");

        /// <summary>
        /// The project item state keys put an underscore between prefix and state, which the
        /// property names drop.
        /// </summary>
        public ImageSource ProjectItemStateAborted => GetIcon("ProjectItemState_Aborted");

        public ImageSource ProjectItemStateComplete => GetIcon("ProjectItemState_Complete");

        public ImageSource ProjectItemStateEdited => GetIcon("ProjectItemState_Edited");

        public ImageSource ProjectItemStateLocked => GetIcon("ProjectItemState_Locked");

        public ImageSource ProjectItemStateNotSent => GetIcon("ProjectItemState_NotSent");

        public ImageSource ProjectItemStateOutdated => GetIcon("ProjectItemState_Outdated");

        public ImageSource ProjectItemStateConflicted => GetIcon("ProjectItemState_Conflicted");

        /// <summary>
        /// Like IconNormalBrush, these four brushes are read from the dictionary on each access
        /// rather than through GetIcon.
        /// </summary>
        public Brush LockedFileBrush => (Brush) this["LockedFileBrush"];

        public Brush NotificationsBrush => (Brush) this["NotificationsBrush"];

        public Brush SyncronizationBrush => (Brush) this["SyncronizationBrush"];

        public Brush ModifiedFileBrush => (Brush) this["ModifiedFileBrush"];

        public ImageSource FavoritesIcon => GetIcon("FavoritesIcon");

        public ImageSource ErrorIcon => GetIcon("ErrorIcon");

        public ImageSource SignErrorIcon => GetIcon("SignErrorIcon");

        public ImageSource WarningIcon => GetIcon("WarningIcon");

        /// <summary>
        /// Shares the OpenIcon cache entry with OpenFileIcon and OpenFolderIcon.
        /// </summary>
        public ImageSource OpenIcon => GetIcon("OpenIcon");

        public ImageSource ApplyRulesIcon => GetIcon("ApplyRulesIcon");

        public ImageSource HomeIcon => GetIcon("HomeIcon");

        public ImageSource FindNextIcon => GetIcon("FindNextIcon");
        public ImageSource FindPreviousIcon => GetIcon("FindPreviousIcon");

        public ImageSource AutoShowingPreviewIcon => GetIcon("AutoShowingPreviewIcon");

        public ImageSource CalcAreaIcon => GetIcon("CalcAreaIcon");

        public ImageSource CalcLengthIcon => GetIcon("CalcLengthIcon");

        public ImageSource CalcChainIcon => GetIcon("CalcChainIcon");

        public ImageSource FreezeIcon => GetIcon("FreezeIcon");

        public ImageSource UnfreezeIcon => GetIcon("UnfreezeIcon");

        public ImageSource RestoreToOriginalLocationIcon => GetIcon("RestoreToOriginalLocationIcon");

        public ImageSource HyperlinkIcon => GetIcon("HyperlinkIcon");

        public ImageSource XpsMergerIcon => GetIcon("XpsMergerIcon");

        public ImageSource GenerateDocumentIcon => GetIcon("GenerateDocumentIcon");

        public ImageSource RotateRightIcon => GetIcon("RotateRightIcon");

        public ImageSource RotateLeftIcon => GetIcon("RotateLeftIcon");

        public ImageSource FallIntoListViewIcon => GetIcon("FallIntoListViewIcon");

        public ImageSource NumerationIcon => GetIcon("NumerationIcon");

        public ImageSource NumerationSettingsIcon => GetIcon("NumerationSettingsIcon");

        public ImageSource AddBookmarkIcon => GetIcon("AddBookmarkIcon");

        public ImageSource InfoIcon => GetIcon("InfoIcon");

        public ImageSource PresentationModeIcon => GetIcon("PresentationModeIcon");

        public ImageSource SignaturesTabIcon => GetIcon("SignaturesTabIcon");

        public ImageSource CertificateInfo => GetIcon("CertificateInfo");

        public ImageSource TimeStampCertificateInfo => GetIcon("TimeStampCertificateInfo");

        public ImageSource ImportSignaturesIcon => GetIcon("ImportSignaturesIcon");

        /// <summary>
        /// The key puts Icon first, IconSignValidWithUnknownCertificate, unlike the property name.
        /// </summary>
        public ImageSource SignValidWithUnknownCertificateIcon => GetIcon("IconSignValidWithUnknownCertificate");

        public ImageSource AnnotationsTabIcon => GetIcon("AnnotationsTabIcon");

        public ImageSource BookmarksTabIcon => GetIcon("BookmarksTabIcon");

        public ImageSource LayersTabIcon => GetIcon("LayersTabIcon");

        public ImageSource CopiedToTheActualVersionIcon => GetIcon("CopiedToTheActualVersionIcon");

        public ImageSource SelectIcon => GetIcon("SelectIcon");

        public ImageSource AnnotationDrawingIcon => GetIcon("AnnotationDrawingIcon");

        public ImageSource AnnotationLineIcon => GetIcon("AnnotationLineIcon");

        public ImageSource AnnotationFigureIcon => GetIcon("AnnotationFigureIcon");

        public ImageSource AnnotationPointIcon => GetIcon("AnnotationPointIcon");

        public ImageSource AnnotationTextIcon => GetIcon("AnnotationTextIcon");

        public ImageSource EnableDisableAnnotationsIcon => GetIcon("EnableDisableAnnotationsIcon");
        public ImageSource EnableDisablePdfStampsIcon => GetIcon("EnableDisablePdfStampsIcon");

        public ImageSource RegularRenderModeIcon => GetIcon("RegularRenderModeIcon");

        public ImageSource OptimizedRenderModeIcon => GetIcon("OptimizedRenderModeIcon");

        public ImageSource TurboRenderModeIcon => GetIcon("TurboRenderModeIcon");

        public ImageSource PublishIcon => GetIcon("PublishIcon");

        public ImageSource RegisterIcon => GetIcon("RegisterIcon");

        public ImageSource RefreshIcon => GetIcon("RefreshIcon");

        public ImageSource AreaCompareIcon => GetIcon("AreaCompareIcon");

        /// <summary>
        /// Marked obsolete. It does no lookup of its own and returns whatever EmptyIcon returns,
        /// including that property's cached object.
        /// </summary>
        [System.Obsolete]
        public ImageSource GeometryAndTextModeIcon => EmptyIcon;

        public ImageSource TextModeIcon => GetIcon("TextModeIcon");

        public ImageSource OverlayModeIcon => GetIcon("OverlayModeIcon");

        public ImageSource ManualModeIcon => GetIcon("ManualModeIcon");

        public ImageSource ByPagesModeIcon => GetIcon("ByPagesModeIcon");

        public ImageSource NextDifferenceIcon => GetIcon("NextDifferenceIcon");

        public ImageSource PreviousDifferenceIcon => GetIcon("PreviousDifferenceIcon");

        public ImageSource AssignToPositionIcon => GetIcon("AssignToPositionIcon");

        public ImageSource RemoveFromPositionIcon => GetIcon("RemoveFromPositionIcon");

        public ImageSource AddVicePersonIcon => GetIcon("AddVicePersonIcon");

        public ImageSource RemoveVicePersonIcon => GetIcon("RemoveVicePersonIcon");

        public ImageSource CompareWithIcon => GetIcon("CompareWithIcon");

        public ImageSource AppointAsAdministratorIcon => GetIcon("AppointAsAdministratorIcon");

        public ImageSource RemoveAdministratorIcon => GetIcon("RemoveAdministratorIcon");

        public ImageSource AdminChatMemberIcon => GetIcon("AdminChatMemberIcon");

        /// <summary>
        /// Micromarks reads the MicromarksIcon key.
        /// </summary>
        public ImageSource Micromarks => GetIcon("MicromarksIcon");

        public ImageSource ListIcon => GetIcon("ListIcon");

        public ImageSource CheckAllIcon => GetIcon("CheckAllIcon");

        public ImageSource UncheckAllIcon => GetIcon("UncheckAllIcon");

        public ImageSource EmptyFilterIcon => GetIcon("EmptyFilterIcon");

        public ImageSource EnabledFilterIcon => GetIcon("EnabledFilterIcon");

        public ImageSource FilterSettingsIcon => GetIcon("FilterSettingsIcon");

        public ImageSource DiscardIcon => GetIcon("DiscardIcon");

        public ImageSource AddFilterIcon => GetIcon("AddFilterIcon");

        public ImageSource AvailableForMeIcon => GetIcon("AvailableForMeIcon");

        public ImageSource LicenseAddIcon => GetIcon("LicenseAddIcon");

        public ImageSource NetworkIcon => GetIcon("NetworkIcon");

        public ImageSource ShowObjectRelatedChatsIcon => GetIcon("ShowObjectRelatedChatsIcon");

        public ImageSource AnnotationHistoryIcon => GetIcon("AnnotationHistoryIcon");

        public ImageSource VoiceAttachmentIcon => GetIcon("VoiceAttachmentIcon");

        public ImageSource MakeWritableIcon => GetIcon("MakeWritableIcon");

        public ImageSource PauseAutomationIcon => GetIcon("PauseAutomationIcon");

        public ImageSource DisactivateAutomationIcon => GetIcon("DisactivateAutomationIcon");

        public ImageSource ActivateAutomationIcon => GetIcon("ActivateAutomationIcon");

        public ImageSource ExpandAllIcon => GetIcon("ExpandAllIcon");

        public ImageSource CollapseAllIcon => GetIcon("CollapseAllIcon");

        public ImageSource PickDiffColorIcon => GetIcon("PickDiffColorIcon");

        public ImageSource SearchByTextIcon => GetIcon("SearchByTextIcon");

        public ImageSource MentionIcon => GetIcon("MentionIcon");

        public ImageSource MarkupPointIcon => GetIcon("MarkupPointIcon");

        public ImageSource MarkupIncIcon => GetIcon("MarkupIncIcon");

        public ImageSource MarkupTextDecorationIcon => GetIcon("MarkupTextDecorationIcon");

        public ImageSource MarkupTextHighLightIcon => GetIcon("MarkupTextHighLightIcon");

        public ImageSource MarkupTextUnderlineIcon => GetIcon("MarkupTextUnderlineIcon");

        public ImageSource MarkupTextStrikeoutIcon => GetIcon("MarkupTextStrikeoutIcon");

        public ImageSource MarkupLineIcon => GetIcon("MarkupLineIcon");

        public ImageSource MarkupArrowIcon => GetIcon("MarkupArrowIcon");

        public ImageSource MarkupRectangleIcon => GetIcon("MarkupRectangleIcon");

        public ImageSource MarkupEllipseIcon => GetIcon("MarkupEllipseIcon");

        public ImageSource MarkupPolylineIcon => GetIcon("MarkupPolylineIcon");

        public ImageSource MarkupCloudIcon => GetIcon("MarkupCloudIcon");

        public ImageSource RecognizeTextIcon => GetIcon("RecognizeTextIcon");

        /// <summary>
        /// These four cast to SolidColorBrush instead of Brush. A gradient or other non-solid brush
        /// stored under these keys therefore throws InvalidCastException, even though the property
        /// type is Brush.
        /// </summary>
        public Brush NormalForeground =>
            (SolidColorBrush) this["NormalForeground"];

        public Brush RedForeground =>
            (SolidColorBrush) this["RedForeground"];

        public Brush ReadOnlyForeground =>
            (SolidColorBrush) this["ReadOnlyForeground"];

        /// <summary>
        /// As with the other brush getters, nothing is cached. The returned object is whatever the
        /// dictionary holds under DisabledForeground at the moment of the read.
        /// </summary>
        public Brush DisabledForeground =>
            (SolidColorBrush) this["DisabledForeground"];
    }
}
