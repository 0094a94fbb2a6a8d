/*
 * Runs the viewer window. It builds the command set, owns the preview model and the current
 * document context, and sends open, close, save, print and shutdown through a file saver manager
 * whose CheckToSaveChanges result gates each of them. Opening a file checks its extension and
 * converts images to a temporary PDF and OXPS files to XPS. It then rebuilds the preview and loads
 * the document on a background task, wiring the annotation, graphic layer, barcode and rotation
 * savers to one shared file saver. Clearing always recreates the preview model and its toolbar
 * buttons, and update checks run on long-running tasks through the update panel model.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Pdf;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.XpsViewer.Annotations;
using Welletec.Pilot.XpsViewer.GraphicLayer;
using Microsoft.Practices.Prism.Commands;
using ReloadEvent = System.EventArgs;

namespace Welletec.Pilot.XpsViewer
{
    public class MainViewModel : PropertyChangedBase, IUpdatableViewer, ISavableContentHost, IRenderHostApp
    {
        /// <summary>
        /// Starts as the bare product name; SetCurrentDocumentTitle appends the opened file's name
        /// and restores this value when there is no file.
        /// </summary>
        private string _title = SpecialDirectoryProvider.ProductName;
        private DelegateCommand _exitCommand;
        private DelegateCommand _showOptionsDialogCommand;
        private XpsViewerUpdatePanelViewModel _xpsViewerUpdatePanelViewModel;
        private XpsPreviewModel _xpsPreviewModel;
        private DelegateCommand _toggleFullscreenCommand;
        private DelegateCommand _openFileCommand;
        private DelegateCommand _closeFileCommand;
        private DelegateCommand _saveFileCommand;
        private DelegateCommand _saveFileAsCommand;
        private DelegateCommand _printCommand;
        private DelegateCommand _aboutCommand;
        private DelegateCommand _checkForUpdatesCommand;
        private DelegateCommand _helpCommand;
        /// <summary>
        /// Stays null until OpenFile or CreateOpenDocumentContext assigns it; the annotation,
        /// graphic layer, barcode and rotation savers created for a document all share this one
        /// instance.
        /// </summary>
        private IFileSaver _fileSaver;
        /// <summary>
        /// Begins with a saver that has a null annotation handler and is replaced whenever a
        /// document is opened, so save, close and shutdown always consult the current document's
        /// saver.
        /// </summary>
        private IFileSaverManager _fileSaverManager;
        private string _currentOpenedFilePath;
        /// <summary>
        /// A fixed name in the temp folder, so each image conversion overwrites the previous
        /// converted PDF.
        /// </summary>
        private const string ConvertedPdfFileName = "converted.pdf";
        /// <summary>
        /// Non-null only while a document is loaded; CanSaveFile and CanToggleFulscreen test
        /// exactly this to enable commands.
        /// </summary>
        private DocumentContext _currentDocumentContext;
        private ViewerAnnotationFactory _annotationFactory;
        private ViewerGraphicLayerFactory _viewerGraphicLayerFactory;
        private ViewerBarcodeLabelsFactory _viewerBarcodeLabelsFactory;
        internal readonly IApplicationSettingsProvider SettingsProvider;

        public XpsViewerUpdatePanelViewModel XpsViewerUpdatePanelViewModel
        {
            get => _xpsViewerUpdatePanelViewModel;
            private set
            {
                _xpsViewerUpdatePanelViewModel = value;
                NotifyOfPropertyChange(nameof(XpsViewerUpdatePanelViewModel));
            }
        }

        public XpsPreviewModel XpsPreviewModel
        {
            get => _xpsPreviewModel;
            set
            {
                _xpsPreviewModel = value;
                NotifyOfPropertyChange(nameof(XpsPreviewModel));
            }
        }

        public string WindowTitle
        {
            get => _title;
            set
            {
                _title = value;
                NotifyOfPropertyChange(nameof(WindowTitle));
            }
        }

        public ICommand OpenFileCommand => _openFileCommand;

        public ICommand CloseFileCommand => _closeFileCommand;

        public ICommand SaveFileCommand => _saveFileCommand;

        public ICommand SaveFileAsCommand => _saveFileAsCommand;

        public ICommand PrintCommand => _printCommand;

        public ICommand ShowOptionsDialogCommand => _showOptionsDialogCommand;

        public ICommand HelpCommand => _helpCommand;

        public ICommand AboutCommand => _aboutCommand;

        public ICommand CheckForUpdatesCommand => _checkForUpdatesCommand;

        public ICommand ExitCommand => _exitCommand;

        public XpsRenderType AppType => XpsRenderType.PilotPdf;

        public ICommand FullScreenCommand => _toggleFullscreenCommand;
        public event EventHandler OnToggleFullscreenMode;
        public IDialogService DialogService { get; }

        /// <summary>
        /// InitCommands must run before EmptyDocumentViewer, because the toolbar buttons added
        /// there wrap the save, open and fullscreen command fields, which would still be null
        /// otherwise.
        /// </summary>
        public MainViewModel(IDialogService dialogService, bool isFullscreen, IApplicationSettingsProvider settingsProvider)
        {
            SettingsProvider = settingsProvider;
            DialogService = dialogService;
            _fileSaverManager = new FileSaveManager(new FileSaver(null), this, DialogService);
            InitCommands(isFullscreen);
            EmptyDocumentViewer(false);
        }

        /// <summary>
        /// Chains to the main constructor without fullscreen, then subscribes to the connect
        /// dialog's submit so an update check follows it, and creates the update panel that every
        /// update check method relies on.
        /// </summary>
        public MainViewModel(IDialogService dialogService, IUpdatableApp updatableApp, IApplicationSettingsProvider settingsProvider) 
            : this(dialogService, false, settingsProvider)
        {
            dialogService.ClickSubmitOnConnectDialogEvent += CheckClientIsUpToDate;
            SettingsProvider = settingsProvider;
            XpsViewerUpdatePanelViewModel = new XpsViewerUpdatePanelViewModel(updatableApp, this, settingsProvider, new XpsViewerUpdateListener());
        }

        /// <summary>
        /// Reset to false at the start of each OpenFile and set true when an image or OXPS file was
        /// converted before loading.
        /// </summary>
        public bool IsConvertedFile { get; set; }

        internal IFileSaver GetFileSaver()
        {
            return _fileSaver;
        }

        /// <summary>
        /// The fullscreen caption and icon are chosen once from the startup state, for example
        /// "Fullscreen (F11)" when not fullscreen; nothing here changes them later.
        /// </summary>
        private void InitCommands(bool isFullscreen)
        {
            var fullscreenCaption = (isFullscreen
                ? XpsRender.Properties.Resources.ExitFullscreen
                : XpsRender.Properties.Resources.Fullscreen) + " (F11)";
            var fullscreenIcon = isFullscreen ? Icons.Instance.FullScreenExitIcon : Icons.Instance.FullScreenIcon;
            _toggleFullscreenCommand = new DelegateCommand(ToggleFullscreen, CanToggleFulscreen)
            {
                Caption = fullscreenCaption,
                Hint = fullscreenCaption,
                Icon = fullscreenIcon,
            };

            _openFileCommand = new DelegateCommand(OpenFile)
            {
                Caption = Properties.Resources.Open,
                Hint = Properties.Resources.Open,
                Icon = Icons.Instance.OpenFileIcon,
            };
            // Closing shares CanSaveFile, so it is enabled only while a document context exists.
            _closeFileCommand = new DelegateCommand(CloseFile, CanSaveFile)
            {
                Caption = Properties.Resources.Close,
                Hint = Properties.Resources.Close
            };
            // The lambdas read _fileSaverManager when they execute, so they follow the manager
            // replaced on each open rather than the one present at construction.
            _saveFileCommand = new DelegateCommand(()=> _fileSaverManager.SaveFile(), CanSaveFile)
            {
                Caption = Properties.Resources.Save,
                Hint = Properties.Resources.Save,
                Icon = Icons.Instance.SaveIcon,
            };
            _saveFileAsCommand = new DelegateCommand(()=>_fileSaverManager.SaveFileAs(), CanSaveFile)
            {
                Caption = Properties.Resources.SaveAs
            };
            _printCommand = new DelegateCommand(Print, CanPrint)
            {
                Caption = Properties.Resources.Print
            };
            _showOptionsDialogCommand = new DelegateCommand(ShowOptionsDialog)
            {
                Caption = Welletec.Pilot.VisualElements.Properties.Resources.GeneralSettingsCaption
            };
            
            _helpCommand = new DelegateCommand(Help)
            {
                Caption = Welletec.Pilot.VisualElements.Properties.Resources.HelpCommandCaption
            };

            
            _aboutCommand = new DelegateCommand(ShowAboutDialog)
            {
                Caption =
                    string.Format(Welletec.Pilot.VisualElements.Properties.Resources.AboutProgramFormatCaption, "Pilot-XPS")
            };

            _checkForUpdatesCommand = new DelegateCommand(CheckForUpdates)
            {
                Caption = Properties.Resources.CheckForUpdates
            };

            _exitCommand = new DelegateCommand(Shutdown)
            {
                Caption = Welletec.Pilot.VisualElements.Properties.Resources.ExitCommandCaption
            };
        }

        /// <summary>
        /// Delegates to the current preview model's print command; the preview model is replaced on
        /// every clear, so this always reads the latest one.
        /// </summary>
        private bool CanPrint()
        {
            return XpsPreviewModel.PrintCommand.CanExecute();
        }

        private void Print()
        {
             XpsPreviewModel.PrintCommand.Execute();
        }

        /// <summary>
        /// Resets the viewer: forgets the path, clears and discards the old preview, disposes the
        /// document context and builds a fresh preview model with stub services. With the default
        /// true the blocking progress stays visible, which OpenFile relies on while loading; false
        /// hides it for an idle empty viewer.
        /// </summary>
        private void EmptyDocumentViewer(bool isShowLoading = true)
        {
            _currentOpenedFilePath = string.Empty;
            XpsPreviewModel?.Clear(false);
            ReleaseCurrentDocumentContext();
            var annotationHandler = new XpsRender.Annotations.AnnotationHandler(DialogService.UiThreadDispatcher, null) { IsActual = true };
            var dummyExtensionService = new DummyExtensionService(true);
            XpsPreviewModel = new XpsPreviewModel(annotationHandler,
                null, new UsualPrintDialogFactory(),
                new ViewerAnnotationProxy(SettingsProvider, DialogService), this, null,
                new PredefinedAccessChecker(true),
                new DefaultHandlerReciever(), ClientFeatures.TaskManager,
                new DefaultLongProcessDialogManager(), new EmptySdkRenderCommandsExtender(), null, dummyExtensionService,
                new DummyClientCommandProvider());
            XpsPreviewModel.AddUpdateMask(EUpdateFlag.UpdateAnnotations);
            // Links the render view model to the preview's own annotation view model so
            // annotations appear on the rendered pages.
            XpsPreviewModel.XpsRenderViewModel.AnnotationViewModel = XpsPreviewModel.AnnotationViewModel;
            if (!isShowLoading)
            {
                XpsPreviewModel.XpsRenderViewModel.HideBlockingProgress();
            }
            XpsPreviewModel.XpsRenderViewModel.ToolbarManager.AddToolbarButton(
                new ToolbarItem(_saveFileCommand)
                {
                    AutomationId = "saveFileToolbarButton"
                }, false, false);
            XpsPreviewModel.XpsRenderViewModel.ToolbarManager.AddToolbarButton(
                new ToolbarItem(_openFileCommand)
                {
                    AutomationId = "openFileToolbarButton"
                }, false, false);
            XpsPreviewModel.XpsRenderViewModel.ToolbarManager.AddToolbarButton(
                new ToolbarItem(_toggleFullscreenCommand)
                {
                    AutomationId = "fullScreenToolbarButton",
                }, true, false);
            // The separator is placed by AutomationId, so it depends on the open button above
            // keeping the id "openFileToolbarButton".
            XpsPreviewModel.XpsRenderViewModel.ToolbarManager.AddSeparator("openFileToolbarButton");
        }

        /// <summary>
        /// Proceeds when CheckToSaveChanges returns true or null and does nothing on false. For
        /// null it additionally resets the file saver after clearing; for true it only clears.
        /// </summary>
        private void CloseFile()
        {
            var wasDataSaved = _fileSaverManager.CheckToSaveChanges();
            if (wasDataSaved == null || wasDataSaved == true)
            {
                EmptyDocumentViewer(false);
                SetCurrentDocumentTitle(null);
                // Can-execute states depend on _currentDocumentContext, which clearing has just
                // set to null, so the bound controls must be refreshed.
                RaiseCanExecuteCommands();
            }

            if (!wasDataSaved.HasValue)
                _fileSaver.Reset();
        }

        private void RaiseCanExecuteCommands()
        {
            _closeFileCommand.RaiseCanExecuteChanged();
            _saveFileCommand.RaiseCanExecuteChanged();
            _saveFileAsCommand.RaiseCanExecuteChanged();
            _printCommand.RaiseCanExecuteChanged();
            _toggleFullscreenCommand.RaiseCanExecuteChanged();
        }

        private void Help()
        {
            DialogService.ShowHelp();
        }

        private void ShowAboutDialog()
        {
            DialogService.ShowAboutDialog();
        }

        /// <summary>
        /// Runs on a long-running task so the UI thread is not blocked; this manual check passes
        /// true, while the startup and settings checks pass false.
        /// </summary>
        private void CheckForUpdates()
        {

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                XpsViewerUpdatePanelViewModel.CheckClientIsUpToDate(true);

            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Only an explicit false cancels opening; true and null both let it continue.
        /// </summary>
        private bool OnFileOpeningStarted()
        {
            var wasDataSaved = _fileSaverManager.CheckToSaveChanges();
            if (wasDataSaved == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Nulling after disposal makes CanSaveFile and CanToggleFulscreen report false and avoids
        /// a second dispose.
        /// </summary>
        private void ReleaseCurrentDocumentContext()
        {
            _currentDocumentContext?.Dispose();
            _currentDocumentContext = null;
        }

        private void OnFileOpened(string filePath)
        {
            SetCurrentDocumentTitle(filePath);
            RaiseCanExecuteCommands();
        }

        /// <summary>
        /// For a path ending in "plan.xps" the title becomes "&lt;product name&gt; - plan.xps"; a
        /// null or empty path falls back to the product name alone.
        /// </summary>
        private void SetCurrentDocumentTitle(string filePath)
        {
            _currentOpenedFilePath = filePath;
            if (!string.IsNullOrEmpty(filePath))
            {
                var fileName = Path.GetFileName(_currentOpenedFilePath);
                WindowTitle = $"{SpecialDirectoryProvider.ProductName} - {fileName}";
            }
            else
            {
                WindowTitle = SpecialDirectoryProvider.ProductName;
            }
        }

        public DocumentContext GetCurrentDocumentContext()
        {
            return _currentDocumentContext;
        }

        /// <summary>
        /// Passes the current context through _fileSaver.Process with false before returning it;
        /// this requires a file saver to have been assigned by an open.
        /// </summary>
        public DocumentContext GetCompiledDocumentContext()
        {
            _fileSaver.Process(_currentDocumentContext, false);
            return _currentDocumentContext;
        }

        public void Clear()
        {
            EmptyDocumentViewer(false);
        }

        /// <summary>
        /// The filter is pipe-separated label and pattern pairs; the first pair groups every
        /// supported type, and the last entry has no trailing pipe.
        /// </summary>
        private void OpenFile()
        {
            var filter = string.Empty;
            filter += $"{Properties.Resources.OpenDocumentSupportedTypes} (*.xps;*.oxps;*.edrwx;*.dwfx;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp)|" +
                      "*.xps;*.oxps;*.edrwx;*.dwfx;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp|";
            filter += $"{Properties.Resources.OpenDocumentOXPSDocuments} (*.oxps)|*.oxps|";
            filter += $"{Properties.Resources.OpenDocumentEDRWXDocuments} (*.edrwx)|*.edrwx|";
            filter += $"{Properties.Resources.OpenDocumentXPSDocuments} (*.xps)|*.xps|";
            filter += $"{Properties.Resources.OpenDocumentDWFxDocuments} (*.dwfx)|*.dwfx|";
            filter += $"{Properties.Resources.OpenDocumentGraphicFiles} (*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp)|*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp";

            var title = Properties.Resources.OpenExistingDocument;
            if (DialogService.ShowOpenFileDialog(title, filter, out string filePath) == true)
            {
                OpenFile(filePath);
            }
        }

        /// <summary>
        /// Order matters: unsupported extensions are rejected first, then conversions replace
        /// filePath, and only after that are unsaved changes checked, so a cancel at that point
        /// happens after any conversion has already run.
        /// </summary>
        internal void OpenFile(string filePath)
        {
            IsConvertedFile = false;
            if (!FileExtensionHelper.IsXpsAlike(filePath) && !FileExtensionHelper.IsGraphicFile(filePath)
                && !FileExtensionHelper.IsOxpsAlike(filePath))
            {
                DialogService.ShowError(XpsViewer.Properties.Resources.FileIsNotSupported);
                return;
            }

            if (FileExtensionHelper.IsGraphicFile(filePath))
            {
                // An image such as "photo.png" becomes temp/converted.pdf, and loading continues
                // from that PDF path.
                var pdfConvertedPath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), ConvertedPdfFileName);
                new PdfAConstructor().CreatePdfFromImage(pdfConvertedPath, filePath);
                filePath = pdfConvertedPath;
                IsConvertedFile = true;
            }

            // Tested on the possibly replaced path; a conversion failure shows its message and
            // stops the open.
            if (FileExtensionHelper.IsOxpsAlike(filePath))
            {
                try
                {
                    filePath = XpsConverter.ConvertOXpsToXps(filePath);
                    IsConvertedFile = true;
                }
                catch (OxpsConvertationException ex)
                {
                    DialogService.ShowError(ex.Message);
                    return;
                }
            }

            if (!OnFileOpeningStarted())
                return;

            // Uses the default isShowLoading true, so the blocking progress stays up until the
            // background load finishes.
            EmptyDocumentViewer();
            // A new saver is bound to the new preview's annotation handler, and the manager is
            // rebuilt around it so later saves target this document.
            _fileSaver = new FileSaver(XpsPreviewModel.AnnotationHandler);
            _fileSaverManager = new FileSaveManager(_fileSaver, this, DialogService);
            // Loading runs off the UI thread, and any exception in it is marshalled back to the UI
            // dispatcher.
            new System.Threading.Tasks.TaskFactory().StartNew(() =>
            {
                try
                {
                Thread.Sleep(1000);
                XpsPreviewModel.IsReadOnly = false;
                // Must come before Show and the factory setup, since it sets
                // _currentDocumentContext, which Show displays and the can-execute checks read.
                CreateDocumentContext(filePath);
                XpsPreviewModel.SetRotationSaver(new RotatorSaver(_fileSaver, XpsPreviewModel.XpsRenderViewModel));

                _annotationFactory = new ViewerAnnotationFactory(_fileSaver, DialogService);
                _viewerGraphicLayerFactory =
                    new ViewerGraphicLayerFactory(_fileSaver, DialogService.UiThreadDispatcher);
                _viewerBarcodeLabelsFactory = new ViewerBarcodeLabelsFactory(_fileSaver);
                XpsPreviewModel.SetFactories(null, _annotationFactory, _viewerBarcodeLabelsFactory,
                    _viewerGraphicLayerFactory, Path.GetFileName(filePath));

                XpsPreviewModel.Show(_currentDocumentContext);
                OnFileOpened(filePath);
                }
                catch (Exception ex)
                {
                    // On failure, shows the error and restores the empty viewer, the default title
                    // and the command states on the UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DialogService.ShowError(ex.Message);
                        EmptyDocumentViewer(false);
                        SetCurrentDocumentTitle(null);
                        RaiseCanExecuteCommands();
                    }));
                }
            });
        }

        /// <summary>
        /// This is the synchronous counterpart of the background open path. It expects _fileSaver
        /// and _currentDocumentContext to be set beforehand, as CreateOpenDocumentContext does, and
        /// it does not rebuild the preview model first.
        /// </summary>
        internal void OpenDocumentContext(DocumentContext context, string filePath)
        {
            _fileSaverManager = new FileSaveManager(_fileSaver, this, DialogService);

            XpsPreviewModel.IsReadOnly = false;
            XpsPreviewModel.SetRotationSaver(new RotatorSaver(_fileSaver, XpsPreviewModel.XpsRenderViewModel));
           
            _annotationFactory = new ViewerAnnotationFactory(_fileSaver, DialogService);
            _viewerGraphicLayerFactory = new ViewerGraphicLayerFactory(_fileSaver, DialogService.UiThreadDispatcher);
            _viewerBarcodeLabelsFactory = new ViewerBarcodeLabelsFactory(_fileSaver);
            XpsPreviewModel.SetFactories(null, _annotationFactory, _viewerBarcodeLabelsFactory,
                _viewerGraphicLayerFactory, Path.GetFileName(filePath));
            XpsPreviewModel.Show(_currentDocumentContext);
            OnFileOpened(filePath);
        }

        /// <summary>
        /// Passed to the preview model so a rotation marks the shared file saver as rotated and
        /// re-renders the context in regular mode.
        /// </summary>
        private class RotatorSaver : IRotationSaver
        {
            private readonly IFileSaver _fileSaver;
            private readonly IPreviewModel _renderViewModel;

            public RotatorSaver(IFileSaver fileSaver, IPreviewModel renderViewModel)
            {
                _fileSaver = fileSaver;
                _renderViewModel = renderViewModel;
            }

            public void SaveRotation(DocumentContext context)
            {
                _fileSaver.HasRotation = true;
                _renderViewModel.Show(context, RenderMode.Regular);              
            }
        }

        /// <summary>
        /// Copies the file into a memory stream so the file handle closes when the using block
        /// ends, and the context reads from memory afterwards.
        /// </summary>
        private void CreateDocumentContext(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                var memoryStream = IoUtils.CreateMemoryStream(stream);
                // Replaces the context without disposing any previous one; OpenFile has already
                // released it through EmptyDocumentViewer.
                _currentDocumentContext = new DocumentContext(memoryStream, new XpsDocumentStrategy());
            }
        }

        private bool CanSaveFile()
        {
            return _currentDocumentContext != null;
        }

        /// <summary>
        /// Only raises the event; switching the window state is left to its subscribers.
        /// </summary>
        private void ToggleFullscreen()
        {
            OnToggleFullscreenMode?.Invoke(this, System.EventArgs.Empty);
        }

        private bool CanToggleFulscreen()
        {
            return _currentDocumentContext != null;
        }

        /// <summary>
        /// An update check follows only when the settings dialog returns true.
        /// </summary>
        private void ShowOptionsDialog()
        {
            if (DialogService.ShowGeneralSettingsDialog() == true)
            {
                CheckClientIsUpToDate(this, ReloadEvent.Empty);
            }
        }

        /// <summary>
        /// An explicit false from CheckToSaveChanges aborts shutdown; otherwise settings are saved
        /// and the context is disposed before the application shuts down.
        /// </summary>
        public void Shutdown()
        {
            var wasDataSaved = _fileSaverManager.CheckToSaveChanges();
            if (wasDataSaved == false)
            {
                return;
            }
            SettingsProvider.SaveSettings();
            ReleaseCurrentDocumentContext();
            System.Windows.Application.Current.Shutdown();
        }

        public ICommand ToggleNavigationCommand { get; private set; }
        
        public string ToggleHintText { get; private set; }
        
        public IContextThreadDispatcher GetDispatcher()
        {
            return DialogService.UiThreadDispatcher;
        }

        /// <summary>
        /// Skips the check entirely unless the startup-check setting is on.
        /// </summary>
        public void CheckClientIsUpToDateOnStart(object sender, EventArgs e)
        {
            if (SettingsProvider.Settings.CheckUpdateonStartUp)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    XpsViewerUpdatePanelViewModel.CheckClientIsUpToDate(false);
                }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Also serves as the connect dialog handler subscribed in the constructor, and it is
        /// reused after the settings dialog is accepted.
        /// </summary>
        public void CheckClientIsUpToDate(object sender, EventArgs e)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                XpsViewerUpdatePanelViewModel.CheckClientIsUpToDate(false);
            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        public void BeginShutdown() => Shutdown();

        public string GetCurrentOpenedFile()
        {
            return _currentOpenedFilePath;
        }

        /// <summary>
        /// Changes only the stored path; the window title is left as it is.
        /// </summary>
        public void SetCurrentOpenedFile(string filePath)
        {
            _currentOpenedFilePath = filePath;
        }

        void ISavableContentHost.SetCurrentDocumentTitle(string filePath)
        {
            SetCurrentDocumentTitle(filePath);
        }

        /// <summary>
        /// Uses the given stream directly as the context's source with no copy, and installs the
        /// caller's saver before wiring everything through OpenDocumentContext.
        /// </summary>
        public void CreateOpenDocumentContext(Stream originalStream, IFileSaver fileSaver, string filePath)
        {
            _fileSaver = fileSaver;
            _currentDocumentContext = new DocumentContext(originalStream, new XpsDocumentStrategy());
            OpenDocumentContext(_currentDocumentContext, filePath);
        }
    }
}
