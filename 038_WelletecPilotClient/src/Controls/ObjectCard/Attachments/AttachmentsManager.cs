/*
 * Keeps the attachment list of one container object for a card or chat view and turns user actions
 * into changes to that list. Items arrive from dialogs, drag and drop, clipboard paste or a
 * microphone recording. Items already in storage are loaded as objects through an objects loader.
 * Other files become new external-file objects: a modifier builds the object, a per-kind
 * preprocessing step adds thumbnails and size or duration attributes, and one completion method
 * applies the modifier and adds the result. Removals of external files made during an editing
 * session are held until OnEditingCompleted, so OnEditingBegin must come before the edits it
 * should cover.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Services;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataModifier;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;
using NAudio.Wave;
using SkiaSharp;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments
{
    public class AttachmentsManager : PropertyChangedBase, IAttachmentsManager, IDropTarget, IChatViewXamlAttachmentsManager
    {
        /// <summary>
        /// Largest side, in pixels, above which a desktop thumbnail is made. It is used by both the
        /// SkiaSharp and the System.Drawing thumbnail paths.
        /// </summary>
        private const double MAX_IMAGE_SIZE_WITHOUT_THUMB = 1280;
        /// <summary>
        /// Largest side, in pixels, of the WebP thumbnail made for pictures.
        /// </summary>
        private const int MAX_THUMBNAIL_WEB_SIZE = 400;
        /// <summary>
        /// Recordings shorter than this many milliseconds are discarded when recording stops.
        /// </summary>
        private const double VOICE_MEMO_REC_DELAY = 500;
        private const string WIDTH_WEB_THUMB = "width_thumb";
        private const string HEIGHT_WEB_THUMB = "height_thumb";
        /// <summary>
        /// Ids requested through LoadAttachments or LoadAttachmentsAsync and not yet added.
        /// AttachmentsLoaded adds them only once every one of them has arrived in _loadingCache.
        /// </summary>
        private readonly HashSet<Guid> _loadingIds = new HashSet<Guid>();
        /// <summary>
        /// Objects that have arrived so far for the ids in _loadingIds, keyed by id. A later
        /// delivery of the same id overwrites the earlier one.
        /// </summary>
        private readonly Dictionary<Guid, IObject> _loadingCache = new Dictionary<Guid, IObject>();

        /// <summary>
        /// Ids of external-file objects removed during an editing session. Their permanent deletion
        /// waits for OnEditingCompleted and is dropped on cancel.
        /// </summary>
        private readonly List<Guid> _externalFilesToDelete = new List<Guid>();

        /// <summary>
        /// Ids of external-file objects created since the last editing session ended.
        /// RemoveAttachment deletes these at once instead of deferring, since nothing outside the
        /// session refers to them yet.
        /// </summary>
        private readonly List<Guid> _newlyAddedExternalFiles = new List<Guid>();

        protected readonly IDialogService _dialogService;
        protected readonly IProjectionsRepository _repository;
        protected readonly IPilotStorage _pilotStorage;
        protected readonly ObservableUniqueCollection<IAttachment> _attachments;
        protected readonly IConnectionListener _connectionListener;
        private readonly INavigationProvider _navigationProvider;
        private readonly IObjectsLoader _objectsLoader;
        private readonly IExternalFilesService _externalFilesService;
        private DelegateCommand _addObjectAttachmentsCommand;
        private DelegateCommand _addFileAttachmentsCommand;
        private DelegateCommand _addFolderAttachmentsCommand;
        private DelegateCommand<IAttachment> _removeSingleAttachmentCommand;
        private DelegateCommand<IList> _removeAttachmentsCommand;
        private DelegateCommand<IAttachment> _openAttachmentCommand;
        private DelegateCommand<IList> _copyAttachmentCommand;
        private DelegateCommand<IList> _saveAsAttachmentCommand;
        private DelegateCommand<IList> _showAttachmentPropertiesCommand;
        private DelegateCommand<IList> _showSharingSettingsCommand;
        private DelegateCommand<IAttachment> _actualizeAttachmentCommand;
        private DelegateCommand _actualizeAllAttachmentsCommand;
        private DelegateCommand<IList> _batchPrintingSelectedElementsCommand;
        private DelegateCommand<object> _messageInputPasteCommand;
        private DelegateCommand _startAudioRecordingCommand;
        private DelegateCommand _stopAudioRecordingCommand;
        private readonly CollectionViewSource _visibleAttachments;
        private readonly IAttachmentToTaskValueSetter _attachmentToTaskValueSetter;
        /// <summary>
        /// Clipboard format name under which CopyAttachment places object links.
        /// </summary>
        public static string CopiedDataTypeName => typeof(NodeViewModel).FullName + "_Copy";
        private bool _showAttachButton = true;
        private bool _allowAddFiles = true;
        private bool _allowAddFolders = true;

        private bool _isEditing;
        private bool _isReadonly;
        private bool _isAttachmentsChanged;
        private Guid _attachmentToFocus;
        private Action _attachmentLoadedAction;
        private DateTime? _voiceMemoRecStartTimestamp;
        private WaveIn _waveIn;
        private WaveFileWriter _waveFileWriter;
        private bool _isAttachMenuOpen;
        private bool _isAttachDialogOpen;
        private INType _externalFileType;
        private ILog _logger;
        private bool _isRecordingVoiceMessage;
        private string _voiceMessageRecordingTime;

        public event EventHandler ActualizeNeededChanged;

        /// <summary>
        /// The optional setter is called with each added object's id, so a task card can fill its
        /// values from a new attachment.
        /// </summary>
        public AttachmentsManager(IViewModelContext viewModelContext, Guid attachmentContainerId, IAttachmentToTaskValueSetter attachmentToTaskValueSetter = null )
        {
            ViewModelContext = viewModelContext;
            AttachmentContainerId = attachmentContainerId;
            _attachmentToTaskValueSetter = attachmentToTaskValueSetter;
            _dialogService = viewModelContext.DialogService;
            _repository = viewModelContext.Context.GetRepository();
            _externalFilesService = viewModelContext.ExternalFilesService;
            _visibleAttachments = new CollectionViewSource();
            _connectionListener = viewModelContext.ConnectionListener;
            _pilotStorage = viewModelContext.PilotStorage;
            _navigationProvider = viewModelContext.Context.GetNavigationProvider();
            // Shared loader used for the dialog, folder and drop paths. LoadAttachments creates
            // its own loader per call instead.
            _objectsLoader = new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher,
                OperationPriority.High);
            // By default no completed tasks are reported, so CanActualizeAllAttachments depends
            // only on the attachments.
            HasCompletedTasks = () => false;
            IsActualizeCommandEnabled = true;
            // Commands are built before _attachments exists. This is only sound because their
            // CanExecute predicates read IsReadonly and the passed list, never the collection.
            InitializeCommands();
            // The comparer makes the collection treat two attachments with the same storage item
            // id as one item.
            _attachments = new ObservableUniqueCollection<IAttachment>(new AttachmentComparer());
            VisibleAttachments.Source = _attachments;
            // The filter hides attachments whose IsVisible is false.
            // OnAttachmentsVisibilityChanged must be called after that flag changes, because the
            // view does not re-filter by itself.
            VisibleAttachments.Filter += VisibleAttachmentsFilter;
        }

        private void InitializeCommands()
        {
            // The add commands and the remove commands are disabled while IsReadonly is set. Open,
            // copy, save-as, sharing and actualize commands carry no CanExecute predicate.
            _addObjectAttachmentsCommand = new DelegateCommand(() => AddObjectAttachmentsCore(GetSelectedObjects().ToList()), CanModifyAttachmentsList)
            {
                Caption = Resources.AddDocumentAttachmentCaption,
                Icon = Theme.Icons.Instance.AttachDocumentIcon,
            };
            _addFileAttachmentsCommand = new DelegateCommand(() => AddFileAttachmentsCore(GetSelectedFiles()), CanModifyAttachmentsList)
            {
                Caption = Resources.AddFileAttachmentCaption,
                Icon = Theme.Icons.Instance.AttachFileIcon,
            };
            _addFolderAttachmentsCommand = new DelegateCommand(() => AddFolderAttachmentsCore(GetSelectedFolders()), CanModifyAttachmentsList)
            {
                Caption = Resources.AddFolderAttachmentCaption,
                Icon = Theme.Icons.Instance.AttachFolderIcon,
            };
            _removeSingleAttachmentCommand = new DelegateCommand<IAttachment>(RemoveAttachment, p => CanModifyAttachmentsList())
            {
                Hint = Resources.CommandDelete,
            };
            _removeAttachmentsCommand = new DelegateCommand<IList>(RemoveAttachments, CanRemoveAttachments)
            {
                Caption = VisualElements.Properties.Resources.RemoveString,
                Icon = Theme.Icons.Instance.RemoveIcon,
            };
            _openAttachmentCommand = new DelegateCommand<IAttachment>(OpenAttachment)
            {
                Caption = Resources.NavigateCommandCaption,
            };
            _copyAttachmentCommand = new DelegateCommand<IList>(CopyAttachment)
            {
                Caption = ClientCore.Properties.Resources.CopyLinkCommandCaption,
                Icon = Theme.Icons.Instance.LinkToIcon,
            };
            _saveAsAttachmentCommand = new DelegateCommand<IList>(SaveAs)
            {
                Caption = Resources.SaveAs,
                Icon = Theme.Icons.Instance.SaveIcon,
            };
            _showAttachmentPropertiesCommand = new DelegateCommand<IList>(ShowAttachmentProperties, CanShowAttachmentProperties)
            {
                Caption = Resources.MenuProperties,
                Icon = Theme.Icons.Instance.ObjectCardIcon,
            };
            _showSharingSettingsCommand = new DelegateCommand<IList>(ShowSharingSettings)
            {
                Caption = ClientCore.Properties.Resources.MenuSharingSettings,
                Icon = Theme.Icons.Instance.SharingSettingsIcon,
            };
            _actualizeAttachmentCommand = new DelegateCommand<IAttachment>(ActualizeAttachment)
            {
                Caption = Resources.ActualizeCommandCaption
            };
            _actualizeAllAttachmentsCommand = new DelegateCommand(ActualizeAllAttachments);
            _batchPrintingSelectedElementsCommand = new DelegateCommand<IList>(BatchPrintingSelectedElements, CanBatchPrint)
            {
                Caption = Resources.BatchPrintSelectedElements,
                Icon = Theme.Icons.Instance.BatchPrintingIcon
            };
            _messageInputPasteCommand = new DelegateCommand<object>(HandleBufferPaste);
            _startAudioRecordingCommand = new DelegateCommand(BeginVoiceMessageRecording);
            _stopAudioRecordingCommand = new DelegateCommand(EndVoiceMessageRecording);
        }

        /// <summary>
        /// Checks the clipboard in a fixed order, and only the first match is used: a file list is
        /// attached as files, then a bitmap is saved as a PNG in the temp folder and attached, then
        /// text is pasted into the TextBox passed as the command parameter.
        /// </summary>
        private void HandleBufferPaste(object sender)
        {
            //получение массива путей файлов  из буфера обмена 
            if (Clipboard.ContainsFileDropList())
            {
                var droppedFilePaths = Clipboard.GetFileDropList();
                List<string> files = droppedFilePaths.Cast<string>().ToList();
                AddFileAttachmentsCore(files);
            }
            // получение изображения из буфера обмена
            else if (Clipboard.ContainsData("Bitmap"))
            {
                // The image is read through Windows Forms so that it can be saved with
                // System.Drawing as a PNG file.
                var image = System.Windows.Forms.Clipboard.GetImage();
                if (image == null)
                    return;
                string backupFolders = Path.GetTempPath();
                // The name comes from GetTimestamp, so two pastes in the same millisecond would
                // share a name.
                string fileName = GetTimestamp() + ".png";
                string filePath = Path.Combine(backupFolders, fileName);
                image.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
                AddFileAttachmentsCore(new List<string>() {filePath});
            }
            else if (Clipboard.ContainsText())
            {

                //получаем текст из буфера обмена
                ((TextBox)sender).Paste();
            }

        }

        private string GetTimestamp()
        {
            // Produces day_month_year_hour_minute_second_millisecond with underscores, a form
            // usable in file names for pasted images and voice recordings.
            return DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss_fff");
        }

        /// <summary>
        /// Makes bound controls re-query CanExecute. Only the commands whose predicate depends on
        /// IsReadonly are refreshed here.
        /// </summary>
        private void InvalidateCommands()
        {
            _addObjectAttachmentsCommand?.RaiseCanExecuteChanged();
            _addFileAttachmentsCommand?.RaiseCanExecuteChanged();
            _addFolderAttachmentsCommand?.RaiseCanExecuteChanged();
            _removeAttachmentsCommand?.RaiseCanExecuteChanged();
            _removeSingleAttachmentCommand?.RaiseCanExecuteChanged();
            _showAttachmentPropertiesCommand?.RaiseCanExecuteChanged();
        }

        private void CopyAttachment(IList objects)
        {
            // Copies links to the attachments' storage objects, not the files themselves.
            // Non-attachment items in the list are skipped.
            ClipboardHandler.SetDataObject(ClipboardCopyObjectLink.CopyObjectsToClipboard(
                objects.OfType<IAttachment>().Select(a => a.StorageItem).ToList(), CopiedDataTypeName,
                ViewModelContext.Context));
        }

        private bool CanBatchPrint(IList list)
        {
            // Needs at least one selected item. The client feature value must then be A or AB.
            if (list == null || list.Count < 1)
                return false;
            var features = ViewModelContext.Context.GetClientFeatures();
            return features == ClientFeatures.A || features == ClientFeatures.AB;
        }

        public bool IsActualizeCommandEnabled { get; set; }
        public List<INodeViewModel> SelectedObjects { get; set; }
        public List<string> SelectedFiles { get; set; }
        /// <summary>
        /// Set by the owner. While it returns true, CanActualizeAllAttachments stays false whatever
        /// the attachments' state.
        /// </summary>
        public Func<bool> HasCompletedTasks { get; set; }
        public Guid AttachmentContainerId { get; }
        public IViewModelContext ViewModelContext { get; }
        /// <summary>
        /// Sort order for the view. Subclasses can override it, and the default is natural
        /// ascending by title.
        /// </summary>
        protected virtual IComparer AttachmentsSortComparer => AttachmentComparers.TitleNaturalAscending;

        public bool IsAttachMenuOpen
        {
            get => _isAttachMenuOpen;
            set
            {
                _isAttachMenuOpen = value;
                NotifyOfPropertyChange(() => IsAttachMenuOpen);
            }
        }

        public bool IsAttachDialogOpen
        {
            get => _isAttachDialogOpen;
            set
            {
                _isAttachDialogOpen = value;
                NotifyOfPropertyChange(() => IsAttachDialogOpen);
            }
        }

        public virtual string Caption => Resources.AttachmentsCaption;
        /// <summary>
        /// No hint is shown on a read-only list, because the user cannot add anything there.
        /// </summary>
        public virtual string EmptyAttachmentsHint => IsReadonly ? null : Resources.EmptyAttachmentsListHint;
        public ObservableCollection<IAttachment> Attachments => _attachments;
        public CollectionViewSource VisibleAttachments => _visibleAttachments;
        public ICommand AddObjectAttachmentsCommand => _addObjectAttachmentsCommand;
        public ICommand AddFileAttachmentsCommand => _addFileAttachmentsCommand;
        public ICommand AddFolderAttachmentsCommand => _addFolderAttachmentsCommand;
        public ICommand RemoveSingleAttachmentCommand => _removeSingleAttachmentCommand;
        public ICommand RemoveAttachmentsCommand => _removeAttachmentsCommand;
        public ICommand OpenAttachmentCommand => _openAttachmentCommand;
        public ICommand CopyAttachmentCommand => _copyAttachmentCommand;
        public ICommand SaveAsAttachmentCommand => _saveAsAttachmentCommand;
        public ICommand ShowAttachmentPropertiesCommand => _showAttachmentPropertiesCommand;
        public ICommand ShowSharingSettingsCommand => _showSharingSettingsCommand;
        public ICommand ActualizeAttachmentCommand => _actualizeAttachmentCommand;
        public ICommand ActualizeAllAttachmentsCommand => _actualizeAllAttachmentsCommand;
        public ICommand BatchPrintingSelectedElementsCommand => _batchPrintingSelectedElementsCommand;
        public ICommand MessageInputPasteCommand => _messageInputPasteCommand;
        public ICommand StartAudioRecordingCommand => _startAudioRecordingCommand;
        public ICommand StopAudioRecordingCommand => _stopAudioRecordingCommand;

        public Guid AttachmentToFocus
        {
            get => _attachmentToFocus;
            set
            {
                _attachmentToFocus = value;
                NotifyOfPropertyChange(() => AttachmentToFocus);
            }
        }

        public bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                // Changing read-only also changes the empty-list hint and the add and remove
                // commands, so all three are refreshed here.
                _isReadonly = value;
                NotifyOfPropertyChange(() => IsReadonly);
                NotifyOfPropertyChange(() => EmptyAttachmentsHint);
                InvalidateCommands();
            }
        }

        public bool IsAttachmentsChanged
        {
            get => _isAttachmentsChanged;
            // Set to true by every add, remove and actualize path. Only subclasses can reset it.
            protected set
            {
                _isAttachmentsChanged = value;
                NotifyOfPropertyChange(() => IsAttachmentsChanged);
            }
        }

        public bool ShowAttachButton
        {
            get => _showAttachButton;
            set
            {
                _showAttachButton = value;
                NotifyOfPropertyChange(() => ShowAttachButton);
            }
        }

        public bool AllowAddFiles
        {
            get => _allowAddFiles;
            set
            {
                _allowAddFiles = value;
                NotifyOfPropertyChange(() => AllowAddFiles);
            }
        }

        public bool AllowAddFolders
        {
            get => _allowAddFolders;
            set
            {
                _allowAddFolders = value;
                NotifyOfPropertyChange(() => AllowAddFolders);
            }
        }

        /// <summary>
        /// The external-file type is looked up once and cached. Every external file created here
        /// gets its type id and size limits from it.
        /// </summary>
        private INType ExternalFileType
        {
            get
            {
                if (_externalFileType == null)
                    _externalFileType = _repository.GetType("externalFile_");
                return _externalFileType;
            }
        }

        private ILog Logger
        {
            get
            {
                if (_logger == null)
                    _logger = LogManager.GetLogger(typeof(AttachmentsManager));
                return _logger;
            }
        }

        protected virtual string PreviewDropString => Resources.AddAsAttachmentDropHint;

        public void AddObjectAttachments(List<INodeViewModel> objects)
        {
            AddObjectAttachmentsCore(objects);
        }

        public void AddFileAttachments(List<string> files)
        {
            AddFileAttachmentsCore(files);
        }

        /// <summary>
        /// True when at least one outdated attachment has not yet been marked for actualizing. Once
        /// ActualizeAllAttachments has flagged every outdated item, it turns false.
        /// </summary>
        public bool CanActualizeAllAttachments =>
            !HasCompletedTasks() && Attachments.Any(a => a.IsOutdated && !a.IsActualizeNeeded);

        /// <summary>
        /// Ids are merged into the pending set, so two overlapping calls share one completion. The
        /// callback is stored for AttachmentsLoaded and is also handed to the loader.
        /// </summary>
        public virtual void LoadAttachments(IEnumerable<Guid> attachmentIds, Action attachmentLoadedAction = null)
        {
            _loadingIds.UnionWith(attachmentIds);
            _attachmentLoadedAction = attachmentLoadedAction;
            var loader = new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher, OperationPriority.High);
            loader.Load(attachmentIds, AttachmentsLoaded, attachmentLoadedAction);
        }

        /// <summary>
        /// Null or empty input is ignored before anything is marked pending. The stored
        /// _attachmentLoadedAction is left unchanged, so a callback from an earlier LoadAttachments
        /// call still runs when this load completes the set.
        /// </summary>
        public async Task LoadAttachmentsAsync(IEnumerable<Guid> ids)
        {
            if (ids == null)
                return;
            var attachmentIds = ids.ToList();
            if (!attachmentIds.Any())
                return;
            _loadingIds.UnionWith(attachmentIds);
            var loader = new AsyncObjectLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher, OperationPriority.High);
            var objects = await loader.LoadAsync(attachmentIds);
            AttachmentsLoaded(objects);
        }

        public virtual void OnAttachmentsVisibilityChanged()
        {
            _visibleAttachments.View.Refresh();
        }

        public void InvalidateActualizeAllCommandState()
        {
            NotifyOfPropertyChange(() => CanActualizeAllAttachments);
        }

        public virtual PreviewDragDropResult PreviewDrop(IDataObject data)
        {
            // A plain file drop is accepted whenever the list is editable, even for files that are
            // not in storage. Those files become external-file attachments in Drop.
            var fileList = data.GetDataPresent(DataFormats.FileDrop) ? data.GetData(DataFormats.FileDrop) as IEnumerable<string> : null;
            if (fileList != null && !IsReadonly)
            {
                return new PreviewDragDropResult(DragDropEffects.Copy, PreviewDropString);
            }
            var filesList = GetPilotStorageFiles(data, _pilotStorage);
            // Otherwise, on an editable list the drop is accepted only for dragged nodes or files
            // known to storage.
            var objectCanBeAttached = IsReadonly ? false : data.GetDataPresent(typeof(NodeViewModel).FullName) || filesList.Any();
            return new PreviewDragDropResult(objectCanBeAttached ? DragDropEffects.Copy : DragDropEffects.None, objectCanBeAttached ? PreviewDropString : null);
        }

        /// <summary>
        /// All three handlers run on every drop. A storage file in a file drop is loaded by
        /// DropFiles, and AddExternalFileAttachment then skips it because it has a storage id.
        /// </summary>
        public void Drop(IDataObject data)
        {
            DropObjects(data);
            DropFiles(data);
            DropExternalFiles(data);
        }

        /// <summary>
        /// Clears the pending external-file lists as well, so no deferred deletion outlives the
        /// cleared list.
        /// </summary>
        public void Clear()
        {
            _newlyAddedExternalFiles.Clear();
            _externalFilesToDelete.Clear();
            _attachments.Clear();
        }

        private void DropExternalFiles(IDataObject data)
        {
            var fileList = data.GetDataPresent(DataFormats.FileDrop) ? data.GetData(DataFormats.FileDrop) as IEnumerable<string> : null;
            if (fileList != null)
            {
                foreach (string file in fileList)
                    AddExternalFileAttachment(file);
            }
        }

        protected virtual IEnumerable<INodeViewModel> GetSelectedObjects()
        {
            // IsAttachDialogOpen is true only while the modal dialog is shown, so views can react
            // to it.
            IsAttachDialogOpen = true;
            var selectedObjects = _dialogService.ShowObjectsExplorerDialog(Resources.ObjectAttachmentsDialogCaption, Resources.AttachCommandCaption);
            IsAttachDialogOpen = false;
            return selectedObjects;
        }

        protected virtual void ShowNotPilotStorageFileWarning(Tuple<string, Guid> selectedFile)
        {
            _dialogService.ShowInfo(Resources.UnableToSelectTheSourceFile,
                string.Format(Resources.TempFileSelectedAsAttachmentWarningFormatString, Path.GetFileName(selectedFile.Item1)));
        }

        protected virtual void LoadAttachmentObjects(List<Guid> itemIdsToLoad)
        {
            // Loaded objects go through AddAttachmentsCore, which drops any already attached.
            _objectsLoader.Load(itemIdsToLoad, objects => AddAttachmentsCore(objects.ToList()));
        }

        protected virtual List<string> GetSelectedFiles()
        {
            IsAttachDialogOpen = true;
            // The focused element is remembered before the file dialog and focus is given back to
            // it afterwards. Any exception from restoring focus is swallowed so that the selection
            // is still returned.
            var element = Keyboard.FocusedElement;
            var selectedFiles = _dialogService.ShowSelectSourceFileDialog(_pilotStorage, Resources.ObjectAttachmentsDialogCaption, true,
                "TaskFileAttachmentsDialogPath", null, GetFileAttachmentsFilter(), false);
            if (element != null)
            {
                try
                {
                    Keyboard.Focus(element);
                }
                catch { }
            }
            IsAttachDialogOpen = false;
            return selectedFiles;
        }

        protected virtual string GetFileAttachmentsFilter()
        {
            return null;
        }

        protected virtual List<string> GetSelectedFolders()
        {
            IsAttachDialogOpen = true;
            var element = Keyboard.FocusedElement;
            var selectedFolder = _dialogService.ShowSelectSourceFolderDialog(_pilotStorage, Resources.ObjectAttachmentsDialogCaption, "TaskDirectoryAttachmentsDialogPath");
            if (element != null)
            {
                try
                {
                    Keyboard.Focus(element);
                }
                catch { }
            }
            IsAttachDialogOpen = false;
            // A cancelled or empty choice gives null, which AddFolderAttachmentsCore treats as
            // nothing selected.
            return string.IsNullOrEmpty(selectedFolder) ? null : new List<string> { selectedFolder };
        }

        protected virtual List<IObject> AddAttachmentsCore(List<IObject> objectsToAdd)
        {
            // Removes objects whose id is already attached. For example, with A attached and [A,
            // B] given, only B is added and returned. The returned list tells the caller which
            // object to focus.
            var objectProxysWithoutDuplicates = objectsToAdd.Where(obj => _attachments.All(at => at.StorageItem.Id != obj.Id)).ToList();
            if (!objectProxysWithoutDuplicates.Any())
                return objectProxysWithoutDuplicates;
            foreach (var objectProxy in objectProxysWithoutDuplicates)
            {
                var attachment = GetAttachmentObject(objectProxy);
                AddAttachment(attachment, objectProxy.Id);
            }
            return objectProxysWithoutDuplicates;
        }

        protected virtual bool ConfirmDeleteAttachments(List<IAttachment> attachments)
        {
            var attachmentsCount = attachments.Count;
            // One attachment is named by title, several by count. A dialog closed without an
            // answer counts as no.
            var message = attachmentsCount == 1
                ? string.Format(Resources.AttachmentRemoveWarningFormatString, attachments[0].Title)
                : string.Format(Resources.MultipleAttachmentsRemoveWarningFormatString, attachmentsCount);
            return _dialogService.AskDeleteConfirmation(message) ?? false;
        }

        protected virtual void RemoveAttachmentsCore(List<IAttachment> attachmentsList)
        {
            foreach (IAttachment attachment in attachmentsList)
                RemoveAttachment(attachment);
        }

        public bool IsRecordingVoiceMessage
        {
            get => _isRecordingVoiceMessage;
            set
            {
                _isRecordingVoiceMessage = value;
                NotifyOfPropertyChange(() => IsRecordingVoiceMessage);
            }
        }

        public string VoiceMessageRecordingTime
        {
            get => _voiceMessageRecordingTime;
            set
            {
                _voiceMessageRecordingTime = value;
                NotifyOfPropertyChange(() => VoiceMessageRecordingTime);
            }
        }

        private void SetVoiceMessageRecordingTime(TimeSpan time)
        {
            // Formats elapsed time as minutes:seconds, so 75 s shows as 01:15.
            VoiceMessageRecordingTime = $"{time:mm\\:ss}";
        }

        /// <summary>
        /// Records 44.1 kHz mono audio from the default input into a timestamp-named WAV file in
        /// the temp folder. The file is attached when recording stops, unless it was too short.
        /// </summary>
        private void BeginVoiceMessageRecording()
        {
            IsRecordingVoiceMessage = true;
            _voiceMemoRecStartTimestamp = DateTime.Now;
            _waveIn = new WaveIn();
            _waveIn.WaveFormat = new WaveFormat(44100, 1);
            _waveIn.DataAvailable += OnWaveInDataAvailable;
            _waveIn.RecordingStopped += (s, e) => OnWaveSourceRecordingStopped();
            var backupFolders = Path.GetTempPath();
            var fileName = GetTimestamp() + ".wav";
            _waveFileWriter = new WaveFileWriter(Path.Combine(backupFolders, fileName), _waveIn.WaveFormat);
            try
            {
                _waveIn.StartRecording();
            }
            catch (Exception exc)
            {
                // A failed start runs the same cleanup as a normal stop, which disposes the device
                // and the writer and resets the recording state.
                OnWaveSourceRecordingStopped();
                Logger.Error(exc.ToString(), exc);
                _dialogService.ShowInfo(Resources.VoiceMessageRecordingFailedTitle, Resources.VoiceMessageRecordingFailedMessage);
            }
        }

        private void EndVoiceMessageRecording()
        {
            // Only asks the device to stop. Cleanup and attaching happen in
            // OnWaveSourceRecordingStopped when the device raises RecordingStopped.
            _waveIn?.StopRecording();
        }

        private void OnWaveInDataAvailable(object sender, WaveInEventArgs e)
        {
            // Updates the shown elapsed time on each buffer.
            if (_voiceMemoRecStartTimestamp != null)
                SetVoiceMessageRecordingTime(DateTime.Now - _voiceMemoRecStartTimestamp.Value);
            
            _waveFileWriter.Write(e.Buffer, 0, e.BytesRecorded);
            // Each buffer is flushed to disk as it arrives, not only at the end.
            _waveFileWriter.Flush();
        }

        private void OnWaveSourceRecordingStopped()
        {
            IsRecordingVoiceMessage = false;
            VoiceMessageRecordingTime = null;
            // The file name is read before the writer is disposed, because the writer field is
            // cleared right after.
            var fileName = _waveFileWriter.Filename;
            _waveIn.Dispose();
            _waveIn = null;
            _waveFileWriter.Dispose();
            _waveFileWriter = null;
            // The timestamp is null if this handler has already run for the current recording.
            // Without this check a second run would attach the file again.
            if (_voiceMemoRecStartTimestamp == null)
                return;

            var timeDelta = DateTime.Now - _voiceMemoRecStartTimestamp.Value;
            _voiceMemoRecStartTimestamp = null;

            // if difference between source and stop recording time is too small then it's usually
            // button double click and we do not add such attachment
            if (timeDelta.TotalMilliseconds < VOICE_MEMO_REC_DELAY)
                return;

            AddExternalFileAttachment(fileName);
        }

        private bool CanAttachExternalFile(string filePath)
        {
            var info = _externalFilesService.GetFileInfo(filePath);
            // The external-file type's configuration judges the extension and size. Only Allowed
            // passes. The two known refusals show a dialog, and any other result returns false
            // silently.
            switch (ExternalFileType.ParsedConfiguration().FileSizeLimitConfiguration.CheckFileAllowance(info.Extension, info.Size))
            {
                case FileAllowanceResult.Allowed:
                    return true;
                case FileAllowanceResult.SizeLimitExceeded:
                    _dialogService.ShowInfo(Resources.ExternalFileNotAllowedTitle, Resources.ExternalFileSizeLimitExceededMessage);
                    break;
                case FileAllowanceResult.FileExtensionNotAllowed:
                    _dialogService.ShowInfo(Resources.ExternalFileNotAllowedTitle, Resources.ExternalFileExtensionNotAllowedMessage);
                    break;
            }
            return false;
        }

        private void AddThumbnail(Stream thumbnailStream, IObjectChangeBuilder objectChangeBuilder, string fileName, DateTime timestamp, IFileStorageProvider fileStorageProvider, bool forWeb = false)
        {

            // The storage key tells the two thumbnails apart. For "photo.png" the desktop key is
            // "photo.png_PilotThumbnail" and the web key is "photo.webp_PilotWebThumbnail".
            string key;
            if (forWeb)
            {
                // NOTE: предотвращаем появленение двойного расширения в имени файла-превью.
                // NOTE: Например "Картинка.png_PilotWebThumbnail" заменяем на "Картинка.webp_PilotWebThumbnail"
                key = Path.GetFileNameWithoutExtension(fileName) + ".webp_PilotWebThumbnail";
            }
            else
            {
                key = fileName + "_PilotThumbnail";
            }

            // The stream is handed over lazily through the factory and read when the modifier
            // needs it. All three dates are set to the same timestamp.
            objectChangeBuilder.AddFile(new DocumentInfo(key, () => thumbnailStream, timestamp, timestamp, timestamp), fileStorageProvider);
        }

        /// <summary>
        /// Creates a new external-file object from a file outside storage. It checks that the file
        /// is new and allowed, rejects content duplicates, adds the file, and then dispatches by
        /// extension. Every path ends in OnExternalFileAttachmentPreprocessingCompleted. The video
        /// path gets there later, from a MediaPlayer event.
        /// </summary>
        private void AddExternalFileAttachment(string filePath)
        {
            // NOTE: Не прицепляем внешний файл, если он уже находится в файловом хранилище Pilot-ICS.
            // NOTE: Может случится при перетаскивании из объект-браузера в Просмотрщик ссылок.
            var anything = _pilotStorage.GetStorageItem<PluginStorageDataObject>(filePath, DataObjects.Create);
            // A non-empty id means the path is already a storage item and is handled elsewhere.
            // Drop relies on this so that a storage file in a file drop is not attached twice.
            if (!anything.DataObject.Id.Equals(Guid.Empty))
                return;

            if (!CanAttachExternalFile(filePath))
                return;

            var fileStream = _externalFilesService.OpenRead(filePath);

            // NOTE: посчитаем MD5 хэш для добавляемого файла, чтобы сравнить его с хэшами существующих вложений
            // NOTE: если такой файл уже есть, он не добавляется повторно

            var attachments = _attachments.OfType<ExternalFileAttachmentBase>().ToList();
            if (attachments.Any())
            {
                var hash = fileStream.ComputeMd5(1048576);
                foreach (var attachment in attachments)
                {
                    if (attachment.File.Md5.Equals(hash))
                    {
                        _dialogService.ShowInfo(Resources.DuplicateAttachmentAddingTitle, Resources.DuplicateAttachmentAddingMessage);
                        return;
                    }
                }
            }


            var objectId = Guid.NewGuid();
            var modifier = _repository.NewModifier();
            // The object has an empty parent id and is created under the external-file type.
            var objectChangeBuilder = modifier.CreateObject(objectId, Guid.Empty, ExternalFileType.Id);
            objectChangeBuilder.AddAccessRecord(0, AccessLevel.Create | AccessLevel.View | AccessLevel.Agreement | AccessLevel.Share, DateTime.MaxValue, AccessInheritance.None, AccessType.Allow);
            var timestamp = DateTime.Now;
            var fileName = Path.GetFileName(filePath); 
            var fileStorageProvider = new FileStorageProvider(ViewModelContext.Context.GetFileStorage());          
            // we want to prevent true stream from disposing
            objectChangeBuilder.AddFile(new DocumentInfo(fileName, () => new NonDisposableStreamWrapper(fileStream), timestamp, timestamp, timestamp), fileStorageProvider);

            var kind = GetExternalFileAttachmentKind(filePath);

            switch (kind)
            {
                case ExternalFileAttachmentKind.Picture:
                    PreprocessExternalFilePictureAttachment(fileStream, modifier, objectChangeBuilder, fileName, timestamp, fileStorageProvider);
                    break;

                case ExternalFileAttachmentKind.Animation:
                    PreprocessExternalFileAnimationAttachment(fileStream, modifier, objectChangeBuilder, fileName, timestamp, fileStorageProvider);
                    break;

                case ExternalFileAttachmentKind.Video:
                    BeginExternalFileVideoAttachmentPreprocessing(fileStream, modifier, objectChangeBuilder, filePath,
                        fileName, timestamp, fileStorageProvider, kind);
                    break;

                case ExternalFileAttachmentKind.Voice:
                    PreprocessExternalFileVoiceAttachment(fileStream, modifier, objectChangeBuilder, filePath);
                    break;

                default:
                    OnExternalFileAttachmentPreprocessingCompleted(fileStream, modifier, objectChangeBuilder);
                    break;
            }
        }

        /// <summary>
        /// Decodes the animation with System.Drawing and takes frame 0 as a PNG. That frame is
        /// shrunk if its larger side exceeds 1280 and stored as the desktop thumbnail. The original
        /// image's width and height are recorded.
        /// </summary>
        private void PreprocessExternalFileAnimationAttachment(Stream fileStream, IModifier modifier, IObjectChangeBuilder objectChangeBuilder, string fileName, DateTime timestamp, IFileStorageProvider fileStorageProvider)
        {
            if (fileStream.CanSeek)
                fileStream.Position = 0;
            var image = System.Drawing.Image.FromStream(fileStream);

            var frameDimension = new System.Drawing.Imaging.FrameDimension(image.FrameDimensionsList[0]);
            //Number of frames
            var frameCount = image.GetFrameCount(frameDimension);

            //Select frame 0
            image.SelectActiveFrame(frameDimension, 0);

            var frameStream = new MemoryStream();
            image.Save(frameStream, System.Drawing.Imaging.ImageFormat.Png);

            // When no resize is needed, the full-size first frame itself becomes the thumbnail.
            var previewStream = GetThumbnailStream(frameStream) ?? frameStream;

            AddThumbnail(previewStream, objectChangeBuilder, fileName, timestamp, fileStorageProvider);

            OnExternalFileAttachmentPreprocessingCompleted(fileStream, modifier, objectChangeBuilder, image.Width,
                image.Height);
        }

        /// <summary>
        /// Runs from MediaOpened, once the player knows the video's natural size and duration. It
        /// renders one frame into a bitmap of that size at 96 DPI, stores it as a PNG thumbnail,
        /// closes the player and completes with width, height and duration in milliseconds.
        /// </summary>
        private void EndExternalFileVideoAttachmentPreprocessing(MediaPlayer mediaPlayer, Stream fileStream, IModifier modifier, IObjectChangeBuilder objectChangeBuilder, string fileName, DateTime timestamp, IFileStorageProvider fileStorageProvider, ExternalFileAttachmentKind externalFileAttachmentKind)
        {

            var width = mediaPlayer.NaturalVideoWidth;
            var height = mediaPlayer.NaturalVideoHeight;
            var duration = 0;
            var naturalDuration = mediaPlayer.NaturalDuration;
            if (naturalDuration.HasTimeSpan)
            {
                // TimeSpan.Seconds is only the seconds part, so a 2.5 s video gives 2 and seeks to
                // 1 s. A 1.9 s video gives 1 and keeps the start.
                if (naturalDuration.TimeSpan.Seconds > 1)
                    // НА одной секунде может быть пустой кадр. Например, при съемке с телефона
                    mediaPlayer.Position = TimeSpan.FromSeconds(1);
            }

            var visual = new DrawingVisual();
            var renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            using (var drawingContext = visual.RenderOpen())
                drawingContext.DrawVideo(mediaPlayer, new Rect(0, 0, width, height));
            renderTargetBitmap.Render(visual);

            // NOTE: генерируем превью из первого кадра видео (если продолжительность больше 1 секунды). 
            var firstFrameStream = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            encoder.Save(firstFrameStream);

            var previewStream = GetThumbnailStream(firstFrameStream) ?? firstFrameStream;

            AddThumbnail(previewStream, objectChangeBuilder, fileName, timestamp, fileStorageProvider);

            mediaPlayer.Close();

            if (naturalDuration.HasTimeSpan)
            {
                // An unknown duration stays 0, and the completion method then writes no duration
                // attribute.
                duration = (int)naturalDuration.TimeSpan.TotalMilliseconds;
            }

            OnExternalFileAttachmentPreprocessingCompleted(fileStream, modifier, objectChangeBuilder, width, height,
                duration);
        }

        /// <summary>
        /// Reads the length from the WAV header through its path rather than the open stream, and
        /// stores it as milliseconds. For example, 3.2 s gives 3200. No thumbnail is made for
        /// audio.
        /// </summary>
        private void PreprocessExternalFileVoiceAttachment(Stream fileStream, IModifier modifier, IObjectChangeBuilder objectChangeBuilder, string filePath)
        {
            var duration = 0;
            using (var stream = new WaveFileReader(filePath))
                duration = (int) stream.TotalTime.TotalMilliseconds;
            OnExternalFileAttachmentPreprocessingCompleted(fileStream, modifier, objectChangeBuilder, duration: duration);
        }

        /// <summary>
        /// Opening media is asynchronous, so this only wires the events and starts the open.
        /// Completion happens in EndExternalFileVideoAttachmentPreprocessing. If the open fails,
        /// only an info dialog is shown.
        /// </summary>
        private void BeginExternalFileVideoAttachmentPreprocessing(Stream fileStream, IModifier modifier, IObjectChangeBuilder objectChangeBuilder, string filePath, string fileName, DateTime timestamp, IFileStorageProvider fileStorageProvider, ExternalFileAttachmentKind externalFileAttachmentKind)
        {
           var mediaPlayer = new MediaPlayer()
            {
                ScrubbingEnabled = true
            }; 

            mediaPlayer.MediaOpened += (sender, args) => EndExternalFileVideoAttachmentPreprocessing(mediaPlayer, fileStream, modifier, objectChangeBuilder,
                fileName, timestamp, fileStorageProvider, externalFileAttachmentKind);
            mediaPlayer.MediaFailed += (sender, args) => _dialogService.ShowInfo(Resources.MediaOpeningFailedTitle, Resources.MediaOpeningFailedMessage);
            mediaPlayer.Open(new Uri(filePath)); // We cannot process the file asynchronously because the DrawVideo method requires it to be rendered or being rendered
        }

        /// <summary>
        /// Decodes the picture with SkiaSharp and makes up to two thumbnails: a PNG at quality 100
        /// limited to 1280 px and a WebP at quality 80 limited to 400 px. Each is added only when
        /// the picture is larger than its limit. Width and height come back as out values either
        /// way, so the original size is still recorded for small pictures.
        /// </summary>
        private void PreprocessExternalFilePictureAttachment(Stream fileStream, IModifier modifier, IObjectChangeBuilder objectChangeBuilder, string fileName, DateTime timestamp, IFileStorageProvider fileStorageProvider)
        {
            if (fileStream.CanSeek) // for web
                fileStream.Position = 0;

            SKImage skImage;
            using (var data = SKData.Create(fileStream))
                skImage = SKImage.FromEncodedData(data);


            MemoryStream thumbImageStream = null;
            MemoryStream thumbWebImageStream = null;
            int width = 0;
            int height = 0;
            int webThumbWidth = 0;
            int webThumbHeight = 0;

            // A null image means SkiaSharp could not decode the data. The object is then completed
            // with zero sizes, so no size attributes are written.
            if (skImage != null)
            {
                using (thumbImageStream = GetThumbnail(skImage, MAX_IMAGE_SIZE_WITHOUT_THUMB, SKEncodedImageFormat.Png, 100, out width, out height))
                using (thumbWebImageStream = GetThumbnail(skImage, MAX_THUMBNAIL_WEB_SIZE, SKEncodedImageFormat.Webp, 80, out webThumbWidth, out webThumbHeight))
                {
                    if (thumbImageStream != null)
                    {
                        objectChangeBuilder.SetAttribute("width", width);
                        objectChangeBuilder.SetAttribute("height", height);
                        AddThumbnail(thumbImageStream, objectChangeBuilder, fileName, timestamp, fileStorageProvider);
                    }

                    //веб-превьюшка
                    if (thumbWebImageStream != null)
                    {
                        objectChangeBuilder.SetAttribute(WIDTH_WEB_THUMB, webThumbWidth);
                        objectChangeBuilder.SetAttribute(HEIGHT_WEB_THUMB, webThumbHeight);
                        AddThumbnail(thumbWebImageStream, objectChangeBuilder, fileName, timestamp, fileStorageProvider, forWeb: true);
                    }
                }
            }
            // For a 300x200 picture neither thumbnail is made, but the out values still hold
            // 300x200. Both the size and the web-thumbnail size attributes are then written as
            // 300x200 here.
            OnExternalFileAttachmentPreprocessingCompleted(fileStream, modifier, objectChangeBuilder, width, height, webThumbWidth: webThumbWidth, webThumbHeight: webThumbHeight);
        }


        /// <summary>
        /// Возвращает поток потока изображения.
        /// </summary>
        /// <param name="image">Оригинальное изображение. Из него будет сгенерирован эскиз</param>
        /// <param name="maxSize">Самый большая сторона эскиза. Обычно ширина или высота может быть больше, в зависимости от ориентации</param>
        /// <param name="format">Формат выходного изобрадения</param>
        /// <param name="quality">Качество изображения. 100 -максимальное, 0 - минимальное.</param>
        /// <param name="width">Ширина эскиза или оригинального изображения, если эскиз не нужен</param>
        /// <param name="height">Высота эскиза или оригинального изображения, если эскиз не нужен</param>
        public static MemoryStream GetThumbnail(SKImage image, double maxSize, SKEncodedImageFormat format, int quality, out int width, out int height)
        {
            // Scales by the smaller of the two side ratios so that the longer side meets maxSize.
            // For example, 4000x3000 with 1280 gives ratios 0.32 and about 0.427, so the result is
            // 1280x960. The same image with 400 gives 400x300. A 1000x800 image with 1280 gives a
            // ratio of 1.28, so null is returned and the original size is reported.
            var iWidth = image.Width;
            var iHeight = image.Height;

            width = iWidth;
            height = iHeight;

            var scaleWidth = (float)maxSize / iWidth;
            var scaleHeight = (float)maxSize / iHeight;

            // на какой максимум нужно уменьшить ту часть изображения, которая больше
            var sizeRatio = Math.Min(scaleWidth, scaleHeight);

            // не приводим к виду меньше заданного
            if (sizeRatio >= 1)
                return null;

            // Casting truncates, so a side can come out one pixel short of the exact product.
            width = (int)(iWidth * sizeRatio);
            height = (int)(iHeight * sizeRatio);

            //создаем битмап требуемого размера и записываем в нем изображение
            using (var bitmap = SKBitmap.FromImage(image))
            using (var scaledBitmap = bitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.High))
            using (var scaleImage = SKImage.FromBitmap(scaledBitmap))
            {
                var target = new MemoryStream();
                using (var data = scaleImage.Encode(format, quality))
                    data.SaveTo(target);
                // The stream is rewound so that callers can read the encoded image from the start.
                target.Position = 0;

                return target;
            }
        }

        /// <summary>
        /// Shrinks a System.Drawing image so that its longer side is 1280 and returns a PNG, or
        /// null when the longer side is 1280 or less. For example, 1920x1080 has a ratio of about
        /// 1.78 and gives 1280x720. A 1080x1920 portrait gives 720x1280.
        /// </summary>
        private MemoryStream GetThumbnailStream(System.Drawing.Image image)
        {
            double largest = Math.Max(image.Width, image.Height);

            if (largest > MAX_IMAGE_SIZE_WITHOUT_THUMB)
            {
                double smallest = Math.Min(image.Width, image.Height);
                if (largest > MAX_IMAGE_SIZE_WITHOUT_THUMB)
                {
                    var fakt = largest / smallest;
                    largest = MAX_IMAGE_SIZE_WITHOUT_THUMB;
                    smallest = largest / fakt;
                }
                // Square images take the portrait branch, which gives the same result since both
                // sides are equal.
                var landscape = image.Width > image.Height;
                var bitmap = ResizeImage(image, landscape ? (int)largest : (int)smallest, landscape ? (int)smallest : (int)largest);

                var thumbnailStream = new MemoryStream();
                bitmap.Save(thumbnailStream, System.Drawing.Imaging.ImageFormat.Png);
                return thumbnailStream;
            }

            return null;
        }

        private MemoryStream GetThumbnailStream(Stream stream)
        {
            var image = System.Drawing.Image.FromStream(stream);
            return GetThumbnailStream(image);
        }

        /// <summary>
        /// Shared end point for every external-file path. Zero values are treated as unknown and
        /// skipped, and the web-thumbnail size is written only when both sides are non-zero. It
        /// then applies the modifier, releases the file stream, reads the saved object back,
        /// records it as newly added and adds it to the list.
        /// </summary>
        protected virtual IObject OnExternalFileAttachmentPreprocessingCompleted(Stream fileStream, IModifier modifier, IObjectChangeBuilder objectChangeBuilder, int width = 0, int height = 0, int duration = 0, int webThumbWidth = 0, int webThumbHeight = 0)
        {
            if (width != 0)
                objectChangeBuilder.SetAttribute("width", width);

            if (height != 0)
                objectChangeBuilder.SetAttribute("height", height);

            if (duration != 0)
                objectChangeBuilder.SetAttribute("duration", duration);

            if (webThumbWidth != 0 && webThumbHeight !=0 )
            {
                objectChangeBuilder.SetAttribute(WIDTH_WEB_THUMB, webThumbWidth);
                objectChangeBuilder.SetAttribute(HEIGHT_WEB_THUMB, webThumbHeight);
            }

            // Apply must come before GetObject, because the object only exists in the repository
            // once the change has been applied.
            modifier.Apply();
            fileStream.Dispose();

            var savedObjectProxy = _repository.GetObject(objectChangeBuilder.Id);
            var attachment = GetAttachmentObject(savedObjectProxy);
            // Recording the id lets RemoveAttachment delete this object at once, even during an
            // editing session.
            _newlyAddedExternalFiles.Add(savedObjectProxy.Id);
            AddAttachment(attachment, savedObjectProxy.Id);
            return savedObjectProxy;
        }

        /// <summary>
        /// Redraws the whole source into a new bitmap of the given size, keeping the source DPI and
        /// using high-quality bicubic sampling. TileFlipXY wrapping mirrors the source at its
        /// edges, which keeps border pixels from blending with transparency.
        /// </summary>
        private static System.Drawing.Bitmap ResizeImage(System.Drawing.Image image, int width, int height)
        {
            var destRect = new System.Drawing.Rectangle(0, 0, width, height);
            var destImage = new System.Drawing.Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        private void AddAttachment(IAttachment attachment, Guid objId)
        {
            _attachments.Add(attachment);
            IsAttachmentsChanged = true;
            
            // Lets a task card copy values from the new attachment, and is called after the item
            // is in the list.
            _attachmentToTaskValueSetter?.AutoFillFromAttachment(objId);
        }

        private void SaveAs(IList attachments)
        {
            // Acts only when the selection holds exactly one external-file attachment with a file
            // name. Other selections are ignored without any message.
            var externalFileAttachments = attachments.OfType<ExternalFileAttachmentBase>().ToList();
            if (externalFileAttachments.Count != 1)
                return;
            var externalFileAttachment = externalFileAttachments.First();
            if (string.IsNullOrEmpty(externalFileAttachment.FileName))
                return;
            var ext = Path.GetExtension(externalFileAttachment.FileName);
            var dlg = new SaveFileDialog
            {
                FileName = externalFileAttachment.FileName,
                AddExtension = true,
                Filter = "(*" + ext + ")|*" + ext + "|" + VisualElements.Properties.Resources.AllFilesFilterString,
                DefaultExt = string.IsNullOrEmpty(ext) ? string.Empty : ext,
            };
            var result = dlg.ShowDialog();
            if (result != null && result.Value)
            {
                var filePath = dlg.FileName;
                SaveExternalFile(externalFileAttachment, filePath);
            }
        }

        public void OnEditingBegin()
        {
            _isEditing = true;
        }

        public void OnEditingCompleted()
        {
            // Deferred removals become permanent only here, when the edit is saved.
            _externalFilesToDelete.ForEach(PermanentlyDeleteExternalFileAttachment);
            OnEditingEnded();
        }

        public void OnEditingCanceled()
        {
            // A cancel drops the deferred deletions, so files removed during the edit stay in
            // storage.
            OnEditingEnded();
        }

        private void OnEditingEnded()
        {
            _newlyAddedExternalFiles.Clear();
            _externalFilesToDelete.Clear();
            _isEditing = false;
        }

        protected virtual void RemoveAttachment(IAttachment attachment)
        {
            // Only external-file objects are deleted from storage. Other attachments are just
            // removed from the list. For example, a file attached before editing and removed
            // during editing is deferred, while one added and removed within the same session is
            // deleted right away.
            if (attachment is ExternalFileAttachmentBase)
            {
                if (_isEditing && !_newlyAddedExternalFiles.Contains(attachment.StorageItem.Id))
                    _externalFilesToDelete.Add(attachment.StorageItem.Id);
                else
                    PermanentlyDeleteExternalFileAttachment(attachment.StorageItem.Id);
            }
            _attachments.Remove(attachment);
            IsAttachmentsChanged = true;
        }

        private void PermanentlyDeleteExternalFileAttachment(Guid id)
        {
            var modifier = _repository.NewModifier();
            var fileStorageProvider = new FileStorageProvider(ViewModelContext.Context.GetFileStorage());
            // The deletion is applied through its own modifier, separately from any pending card
            // edit.
            modifier.DeletePermanently(id, fileStorageProvider);
            modifier.Apply();
        }

        protected List<Guid> GetIdsToDrop(IDataObject data)
        {
            var itemIdsToLoad = new List<Guid>();
            if (!data.GetDataPresent(typeof(NodeViewModel).FullName))
                return itemIdsToLoad;
            // The drag data is expected to be an ArrayList of Guid values under the NodeViewModel
            // type name. Any other shape gives an empty list.
            var arrayList = data.GetData(typeof(NodeViewModel).FullName) as ArrayList;
            if (arrayList == null)
                return itemIdsToLoad;
            return arrayList.Cast<Guid>().ToList();
        }

        /// <summary>
        /// Can be called several times per load. Results are collected until their count matches
        /// the pending ids, and only then are all of them added in the set's order. The pending
        /// state is cleared and the stored callback runs. For example, with ids {a, b}, a call with
        /// a only waits, and the next call with b adds both.
        /// </summary>
        private void AttachmentsLoaded(IEnumerable<IObject> objects)
        {
            foreach (var anObject in objects)
                _loadingCache[anObject.Id] = anObject;

            if (_loadingCache.Count != _loadingIds.Count)
                return;

            foreach (var id in _loadingIds)
            {
                var attachment = GetAttachmentObject(_loadingCache[id]);
                AddAttachment(attachment, id);
            }

            _loadingIds.Clear();
            _loadingCache.Clear();

            if (_attachmentLoadedAction != null)
                _attachmentLoadedAction.Invoke();
        }

        private void VisibleAttachmentsFilter(object sender, FilterEventArgs e)
        {
            var attachment = e.Item as IAttachment;
            if (attachment == null)
                return;
            e.Accepted = attachment.IsVisible;
        }

        private void AddObjectAttachmentsCore(List<INodeViewModel> selectedNodes)
        {
            if (!selectedNodes.Any())
                return;
            // Every selected node is expected to be an IObjectNodeViewModel, because the cast has
            // no check.
            var objectProxys = selectedNodes.Select(x => ((IObjectNodeViewModel)x).StorageItem).ToList();
            var objectsAdded = AddAttachmentsCore(objectProxys);
            if (objectsAdded.Any())
                AttachmentToFocus = objectsAdded.Last().Id;
        }

        private static ExternalFileAttachmentKind GetExternalFileAttachmentKind(string filePath)
        {
            // Matching ignores case, so "photo.JPG" is a picture. A name without an extension, or
            // with any unlisted one, is a plain file. The same mapping chooses both the
            // preprocessing at creation and the attachment class when the object is shown.
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".bmp":
                case ".ico":
                case ".jpe":
                case ".jpg":
                case ".png":
                case ".tif":
                case ".jpeg":
                case ".tiff":
                case ".webp":
                    return ExternalFileAttachmentKind.Picture;
                case ".gif":
                    return ExternalFileAttachmentKind.Animation;
                case ".wmv":
                case ".mp4":
                case ".mpg":
                case ".3gp":
                case ".ogv":
                case ".asf":
                case ".avi":
                case ".f4v":
                case ".m4v":
                case ".flv":
                case ".mkv":
                case ".mov":
                case ".vob":
                case ".mts":
                case ".mxf":
                case ".mpeg":
                case ".m2ts":
                case ".webm":
                case ".ts":
                    return ExternalFileAttachmentKind.Video;
                case ".wav":
                    return ExternalFileAttachmentKind.Voice;
                default:
                    return ExternalFileAttachmentKind.File;
            }
        }

        private void AddFileAttachmentsCore(List<string> selectedFiles)
        {
            if (selectedFiles == null || !selectedFiles.Any())
                return;

            // Each path is paired with its storage id. An empty id means the file is outside
            // storage and becomes an external-file attachment, while the others are loaded as
            // existing objects.
            var pilotStorageFiles = selectedFiles.Select(x => new Tuple<string, Guid>(x, _pilotStorage.GetStorageItemId(x))).ToList();
            var notPilotStorageFiles = pilotStorageFiles.Where(f => f.Item2 == Guid.Empty).ToList();

            notPilotStorageFiles.ForEach(f => AddExternalFileAttachment(f.Item1));

            var itemIdsToLoad = pilotStorageFiles.Where(x => x.Item2 != Guid.Empty).Select(x => x.Item2).ToList();

            if (!notPilotStorageFiles.Any() && !itemIdsToLoad.Any())
                //nothing is selected if we are here but return to choose files :)
                _dialogService.OnUiThreadAsync(() =>
                    AddFileAttachmentsCore(GetSelectedFiles().ToList())); // открывать попап после отработки PreviewMouseDown

            LoadAttachmentObjects(itemIdsToLoad);
        }

        private void AddFolderAttachmentsCore(List<string> selectedFolders)
        {
            if (selectedFolders == null || !selectedFolders.Any())
                return;

            // Folders must already be in storage. Others only trigger a warning, since folders are
            // never imported as external files.
            var pilotStorageFiles = selectedFolders.Select(x => new Tuple<string, Guid>(x, _pilotStorage.GetStorageItemId(x))).ToList();
            foreach (var selectedFile in pilotStorageFiles)
            {
                if (selectedFile.Item2 == Guid.Empty)
                    ShowNotPilotStorageFileWarning(selectedFile);
            }

            var itemIdsToLoad = pilotStorageFiles.Where(x => x.Item2 != Guid.Empty).Select(x => x.Item2).ToList();
            // When none of the chosen folders can be used, the folder dialog is offered again
            // asynchronously.
            if (!itemIdsToLoad.Any())
            {
                _dialogService.OnUiThreadAsync(() =>
                    AddFolderAttachmentsCore(GetSelectedFolders())); // открывать попап после отработки PreviewMouseDown
            }

            LoadAttachmentObjects(itemIdsToLoad);
        }

        private IAttachment GetExternalFileAttachment(IObject obj)
        {
            // The kind is taken from the name of the first file in the object's current snapshot,
            // so the object must have at least one file.
            var kind = GetExternalFileAttachmentKind(obj.ActualFileSnapshot.Files.First().Name);
            switch (kind)
            {
                case ExternalFileAttachmentKind.Picture:
                    return new ExternalFilePictureAttachment(obj, this, _repository, _dialogService,
                        ViewModelContext.Context.GetFileLoadOperationFactory());
                case ExternalFileAttachmentKind.Animation:
                    return new ExternalFileAnimationAttachment(obj, this, _repository, _dialogService,
                        ViewModelContext.Context.GetFileLoadOperationFactory());
                case ExternalFileAttachmentKind.Video:
                    return new ExternalFileVideoAttachment(obj, this, _repository, _dialogService,
                        ViewModelContext.Context.GetFileLoadOperationFactory());
                case ExternalFileAttachmentKind.Voice:
                    return new ExternalFileVoiceAttachment(obj, this, _repository, _dialogService,
                        ViewModelContext.Context.GetFileLoadOperationFactory());
                case ExternalFileAttachmentKind.File:
                    return new ExternalFileGenericAttachment(obj, this, _repository, _dialogService,
                        ViewModelContext.Context.GetFileLoadOperationFactory());
                default:
                    throw new NotSupportedException();
            }
        }

        protected IAttachment GetAttachmentObject(IObject obj)
        {
            IAttachment attachment;
            // Chooses the attachment class by the object's type name: files, shortcuts and
            // external files have their own classes, and any other type is shown as a generic
            // object attachment.
            switch (obj.Type.Name)
            {
                case "File":
                    attachment = new FileAttachment(obj, this, _repository, _dialogService);
                    break;
                case "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8":
                    attachment = new ShortcutAttachment(obj, this, ViewModelContext, _dialogService);
                    break;
                case "externalFile_":
                    attachment = GetExternalFileAttachment(obj);
                    break;
                default:
                    attachment = new ObjectAttachment(obj, this, ViewModelContext, _dialogService);
                    break;
            }
            return attachment;
        }

        public void RemoveAttachments(IList attachmentsList)
        {
            var list = attachmentsList.OfType<IAttachment>().ToList();
            RemoveAttachmentsCore(list);
        }

        private bool CanRemoveAttachments(IList attachments)
        {
            if (attachments == null)
                return false;
            return CanModifyAttachmentsList() && attachments.OfType<IAttachment>().Any();
        }

        private bool CanModifyAttachmentsList()
        {
            return IsReadonly == false;
        }

        private void ShowAttachmentProperties(IList attachments)
        {
            // Only the first attachment is used. CanShowAttachmentProperties keeps the command
            // disabled unless exactly one is selected.
            attachments.OfType<IAttachment>().ElementAt(0).ShowProperties();
        }

        private bool CanShowAttachmentProperties(IList attachments)
        {
            if (attachments == null)
                return false;
            // Requires exactly one selected item, and that item must be an attachment with a
            // storage item.
            if (attachments.Count != 1)
                return false;
            if (attachments.OfType<IAttachment>().Select(a => a.StorageItem).FirstOrDefault() == null)
                return false;
            return true;
        }

        private void ShowSharingSettings(IList attachments)
        {
            var objects = attachments.OfType<IAttachment>().Select(a => a.StorageItem).ToList();
            SharingSettingsViewModel.ShowSharingSettingsDialog(ViewModelContext, objects, false, DialogOptions.DefaultDialogOptions);
        }

        private void OpenAttachment(IAttachment attachment)
        {
            var externalFileAttachment = attachment as ExternalFileAttachmentBase;
            if (externalFileAttachment != null)
            {
                OpenExternalFileAttachment(externalFileAttachment);
            }
            else
            {
                OpenObjectAttachment(attachment);
            }
        }

        private void OpenExternalFileAttachment(ExternalFileAttachmentBase externalFileAttachment)
        {
            var filePath = GetTempFilePath(externalFileAttachment);
            // The attachment is written to a free temp path first and opened with its associated
            // program only after the write has finished.
            SaveExternalFile(externalFileAttachment, filePath, () => StartProcessToOpenAttachment(filePath));
        }

        private void OpenObjectAttachment(IAttachment attachment)
        {
            if (_navigationProvider == null)
                return;

            // Inside a container, a link can point at a specific version. When that version
            // differs from the object's current snapshot, that version is opened. This path does
            // not check IsForbidden.
            if (AttachmentContainerId != Guid.Empty)
            {
                var version = GetVersion(attachment);
                if (version.HasValue && version.Value != attachment.StorageItem.ActualFileSnapshot.Created)
                {
                    _navigationProvider.ShowObject(attachment.StorageItem.Id, version.Value);
                    return;
                }
            }
            if (attachment.IsForbidden)
                return;
            _navigationProvider.ShowObject(attachment.StorageItem.Id);
        }

        private void StartProcessToOpenAttachment(string filePath)
        {
            try
            {
                // Opens the file with the program the shell associates with it. Any failure is
                // shown to the user instead of being thrown.
                System.Diagnostics.Process.Start(filePath);
            }
            catch (Exception ex)
            {
                _dialogService.ShowInfo(Resources.FileOpenErrorTitle, ex.Message);
            }
        }

        private string GetTempFilePath(ExternalFileAttachmentBase attachment)
        {
            var tempDirPath = Path.GetTempPath();
            var attachmentFileName = Path.GetFileName(attachment.FileName);
            var attempt = 0;
            while (true)
            {
                // Adds a counter until the name is free. If "report.pdf" exists, it tries "report
                // (1).pdf", then "report (2).pdf", and so on.
                var fileName = attempt == 0 ? attachmentFileName : string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(attachmentFileName), attempt, Path.GetExtension(attachmentFileName));
                var filePath = Path.Combine(tempDirPath, fileName);
                if (!File.Exists(filePath))
                    return filePath;
                ++attempt;
            }
        }

        private void SaveExternalFile(ExternalFileAttachmentBase externalFileAttachment, string filePath, Action callback = null)
        {
            // The data arrives through a callback. The stream is rewound before copying, and the
            // callback runs only after the target file has been closed.
            externalFileAttachment.LoadData(stream =>
            {
                using (var fileStream = File.Create(filePath))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(fileStream);
                }
                callback?.Invoke();
            });
        }

        private void ActualizeAttachment(IAttachment attachment)
        {
            // Only outdated attachments are marked. Each mark refreshes
            // CanActualizeAllAttachments, sets IsAttachmentsChanged and raises
            // ActualizeNeededChanged so that the owner can react.
            if (!attachment.IsOutdated)
                return;
            attachment.IsActualizeNeeded = true;
            InvalidateActualizeAllCommandState();
            IsAttachmentsChanged = true;
            ActualizeNeededChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ActualizeAllAttachments()
        {
            foreach (var attachment in Attachments)
            {
                ActualizeAttachment(attachment);
            }
        }

        private void BatchPrintingSelectedElements(IList attachments)
        {
            // Only the storage ids are passed, and the dialog does the printing.
            var ids = attachments.OfType<IAttachment>().Select(a => a.StorageItem.Id).ToList();
            _dialogService.ShowBatchPrintDialog(ids, ViewModelContext);
        }

        private DateTime? GetVersion(IAttachment attachment)
        {
            // Looks up the container's relation to this attachment and returns the version stored
            // on it. When no relation targets the attachment, FirstOrDefault gives the default
            // value, which maps to null.
            var relationObject = _repository.GetObject(AttachmentContainerId);
            var relation = relationObject.Relations.FirstOrDefault(x => x.TargetId == attachment.StorageItem.Id);
            if (relation.Equals(default(DRelation)))
                return null;
            return relation.VersionId;
        }

        private void DropObjects(IDataObject data)
        {
            var ids = GetIdsToDrop(data);
            // Loaded objects go through AddAttachmentsCore, so objects already attached are
            // skipped.
            if (ids.Any())
                _objectsLoader.Load(ids, objects => AddAttachmentsCore(objects.ToList()));
        }

        private void DropFiles(IDataObject data)
        {
            var pilotFiles = GetPilotStorageFiles(data, _pilotStorage);
            if (!pilotFiles.Any())
                return;
            // Only files with a storage id reach here, so each one is loaded as an existing
            // object.
            _objectsLoader.Load(pilotFiles.Select(x => x.Item2), objects => AddAttachmentsCore(objects.ToList()));
        }

        private static List<Tuple<string, Guid>> GetPilotStorageFiles(IDataObject dataObject, IPilotStorage pilotStorage)
        {
            var fileList = dataObject.GetDataPresent(DataFormats.FileDrop) ? dataObject.GetData(DataFormats.FileDrop) as IEnumerable<string> : null;
            if (fileList == null)
                return new List<Tuple<string, Guid>>();

            // Keeps only paths that storage knows, paired with their ids. Paths outside storage
            // are left to DropExternalFiles.
            return fileList.Select(x => new Tuple<string, Guid>(x, pilotStorage.GetStorageItemId(x))).Where(x => x.Item2 != Guid.Empty).ToList();
        }

        private static void ClearTempFile(string filePath)
        {
            File.Delete(filePath);
        }

        /// <summary>
        /// Treats two attachments as equal when they wrap the same storage object id. Two nulls are
        /// equal, while one null and one attachment are not.
        /// </summary>
        private class AttachmentComparer : IEqualityComparer<IAttachment>
        {
            public bool Equals(IAttachment x, IAttachment y)
            {
                if (x == null && y == null)
                    return true;
                if (x == null || y == null)
                    return false;
                return x.StorageItem.Id == y.StorageItem.Id;
            }

            public int GetHashCode(IAttachment obj)
            {
                return obj.StorageItem.Id.GetHashCode();
            }
        }
    }
}
