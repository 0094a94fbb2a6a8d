/*
 * Backs the export dialog for a set of selected project nodes. It holds the export options the
 * view binds to, tracks validation errors, and lets the user pick a target folder and a logo
 * image. The constructor fills in defaults and builds a TypesViewModel whose checkboxes call back
 * into OnErrorsChanged, which decides again whether Save may run. Save only closes the view. The
 * export starts when StartExport is called: it builds a fresh exporter and hands it, with the
 * selected nodes and the root, to the save command.
 */
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportFactory;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using CommonServiceLocator;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using INodeSortingService = Welletec.Pilot.ProjectionsRepository.INodeSortingService;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    /// <summary>
    /// Serves as the validation-error handler for its type checkboxes and, passed as `this` to the
    /// save command, as the source of export settings.
    /// </summary>
    public class SaveProjectDialogViewModel : PropertyChangedBase, IValidationErrorsHandler, IExportInfo
    {
        private readonly IntRangeChecker _validSymbolsRange;
        private readonly DelegateCommand _browseCommand;
        private readonly DelegateCommand _loadFromDiskCommand;
        private readonly IDialogService _dialogService;
        private IProjectExporter _projectExporter;
        private ExportProjectCommand _saveCommand;
        private string _selectedPath;
        private int _fileMaxNumberOfSymbols;
        private int _folderMaxNumberOfSymbols;
        private string _projectName;
        private string _organisationName;
        private string _selectedLogo;
        private bool _isSaving;
        private TypesViewModel _typesViewModel;
        private bool _includeSourceFile;
        private bool _enabledIncludeSourceFile;
        private bool _compressToZip;
        private bool _generateHtml;
        private SignSaveMode _signSaveMode;
        private bool _generateXml;
        private bool _includeSecretFiles;
        private bool _savePrintDocuments;
        private bool _enabledIncludeSecretFiles;

        /// <summary>
        /// Relative path used as the logo until LoadFromDisk replaces it with a file the user
        /// picked.
        /// </summary>
        private const string DEFUALT_LOGO = "ProjectExportTemplates/logo.png";
        private ExceptionInvoker _exceptionListener;
        private IMultiSelectManager _multiSelectManager;
        private IContextWrapper _context;
        private IConnectionListener _connectionListener;
        private INodeSortingService _contextSortingService;

        /// <summary>
        /// The dialog over the selected nodes of the root project: every type under them listed
        /// (checked), names limited to 100 characters, the organisation's logo by default; Save
        /// closes the dialog, and the export then reports to the progress listener.
        /// </summary>
        public SaveProjectDialogViewModel(IEnumerable<IVersionableObjectNodeViewModel> selectedNodes, IVersionableObjectNodeViewModel rootProject,
            IDialogService dialogService, IContextWrapper context, IConnectionListener connectionListener, IMultiSelectManager multiSelectManager,
            IProgressListener progressListener)
        {
            // The selection is materialised once, so the later Count, Select and All calls all see
            // the same set of nodes.
            SelectedNodes = selectedNodes.ToList();
            RootProject = rootProject;
            _dialogService = dialogService;
            _context = context;
            _connectionListener = connectionListener;
            _multiSelectManager = multiSelectManager;
            _contextSortingService = context.SortingService;
            _exceptionListener = new ExceptionInvoker();
            _validSymbolsRange = new IntRangeChecker { Minimum = 1, Maximum = 255 };
            _browseCommand = new DelegateCommand(Browse);
            _loadFromDiskCommand = new DelegateCommand(LoadFromDisk);
            // Save is allowed only while there are no validation errors and a target path is set.
            // AllObjectsCount is passed as a delegate, so the command reads the current value
            // rather than the value at construction.
            _saveCommand = new ExportProjectCommand(() => CloseView(true),
                () => (Errors == null || Errors.Count == 0) && !string.IsNullOrEmpty(SelectedPath),
                this, progressListener, () => AllObjectsCount);

            SignSaveModes = System.Enum.GetValues(typeof(SignSaveMode)).Cast<SignSaveMode>().ToList();
            // Defaulting to the Desktop folder gives a non-empty path, so Save can run without a
            // Browse first.
            SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // With no root project the name stays null instead of throwing.
            ProjectName = rootProject?.StorageItem.Title;
            FileMaxNumberOfSymbols = 100;
            FolderMaxNumberOfSymbols = 100;
            SelectedLogo = DEFUALT_LOGO;
            GenerateHtml = true;
            GenerateXml = true;
            AllObjectsCount = SelectedNodes.Count();
            // This has to come after the save command is created, because each TypeView sets
            // IsChecked in its constructor, which calls OnErrorsChanged.
            TypesViewModel = new TypesViewModel(SelectedNodes.Select(n => n.Type).Distinct(), context.GetRepository(), this);
            // The source-file option is offered only when at least one selected root type can be
            // mounted to disk.
            EnabledIncludeSourceFile = TypesViewModel.IsSourceFilesExportEnabled;
            SetUpSecretFilesCheckBox(SelectedNodes);
        }

        public Dictionary<object, IList<string>> Errors { get; set; }
        /// <summary>
        /// Called by TypeView on every checkbox toggle. It raises CanExecuteChanged so the Save
        /// button re-reads the error check; the null guard covers calls made before the command
        /// exists.
        /// </summary>
        public void OnErrorsChanged()
        {
            if (_saveCommand != null)
                _saveCommand.RaiseCanExecuteChanged();
        }

        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                _isSaving = value;
                NotifyOfPropertyChange(nameof(IsSaving));
                // IsEnabled is derived from the same field, so the view is told about both
                // properties together.
                NotifyOfPropertyChange(nameof(IsEnabled));
            }
        }

        public bool IsEnabled => !_isSaving;

        public string SelectedPath
        {
            get => _selectedPath;
            set
            {
                _selectedPath = value;
                NotifyOfPropertyChange(nameof(SelectedPath));
            }
        }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                _projectName = value;
                NotifyOfPropertyChange(nameof(ProjectName));
            }
        }

        public string OrganisationName
        {
            get => _organisationName;
            set
            {
                _organisationName = value;
                NotifyOfPropertyChange(nameof(OrganisationName));
            }
        }

        /// <summary>
        /// Always returns the fixed string "#".
        /// </summary>
        public string OrganisationWebsite => "#";

        public int FileMaxNumberOfSymbols
        {
            get => _fileMaxNumberOfSymbols;
            set
            {
                _fileMaxNumberOfSymbols = value;
                NotifyOfPropertyChange(nameof(FileMaxNumberOfSymbols));
            }
        }

        public int FolderMaxNumberOfSymbols
        {
            get => _folderMaxNumberOfSymbols;
            set
            {
                _folderMaxNumberOfSymbols = value;
                NotifyOfPropertyChange(nameof(FolderMaxNumberOfSymbols));
            }
        }

        public string SelectedLogo
        {
            get => _selectedLogo;
            set
            {
                _selectedLogo = value;
                NotifyOfPropertyChange(nameof(SelectedLogo));
            }
        }

        public bool IncludeSourceFile
        {
            get => _includeSourceFile;
            set
            {
                _includeSourceFile = value;
                NotifyOfPropertyChange(nameof(IncludeSourceFile));
            }
        }

        public bool IncludeSecretFiles
        {
            get => _includeSecretFiles;
            set
            {

                // While the checkbox is disabled, writes are ignored and the current value is
                // kept.
                if (!EnabledIncludeSecretFiles)
                    return;
                _includeSecretFiles = value;
                NotifyOfPropertyChange(nameof(IncludeSecretFiles));
            }
        }

        public bool EnabledIncludeSourceFile
        {
            get => _enabledIncludeSourceFile;
            set
            {
                _enabledIncludeSourceFile = value;
                NotifyOfPropertyChange(nameof(EnabledIncludeSourceFile));
            }
        }

        public bool EnabledIncludeSecretFiles
        {
            get => _enabledIncludeSecretFiles;
            set
            {
                _enabledIncludeSecretFiles = value;
                NotifyOfPropertyChange(nameof(EnabledIncludeSecretFiles));
            }
        }

        public bool CompressToZip
        {
            get => _compressToZip;
            set
            {
                _compressToZip = value;
                NotifyOfPropertyChange(nameof(CompressToZip));
            }
        }

        public bool GenerateHtml
        {
            get => _generateHtml;
            set
            {
                _generateHtml = value;
                NotifyOfPropertyChange(nameof(GenerateHtml));
            }
        }

        public bool GenerateXml
        {
            get => _generateXml;
            set
            {
                _generateXml = value;
                NotifyOfPropertyChange(nameof(GenerateXml));
            }
        }

        public bool SavePrintDocuments
        {
            // The stored flag survives mode changes. For example, set it to true and then switch
            // to Update: it reads false. Switch back to any other mode and it reads true again.
            get => _savePrintDocuments && CanSavePrintDocuments;
            set
            {
                _savePrintDocuments = value;
                NotifyOfPropertyChange(nameof(SavePrintDocuments));
            }
        }

        public bool CanSavePrintDocuments => SignSaveMode != SignSaveMode.Update;

        public IReadOnlyList<SignSaveMode> SignSaveModes { get; }

        public SignSaveMode SignSaveMode
        {
            get => _signSaveMode;
            set
            {
                // CanSavePrintDocuments and SavePrintDocuments both depend on the mode, so all
                // three notifications are raised.
                _signSaveMode = value;
                NotifyOfPropertyChange(nameof(SignSaveMode));
                NotifyOfPropertyChange(nameof(CanSavePrintDocuments));
                NotifyOfPropertyChange(nameof(SavePrintDocuments));
            }
        }
        /// <summary>
        /// Range of 1 to 255 exposed to the view for the two max-symbol fields.
        /// </summary>
        public IntRangeChecker ValidSymbolsRange => _validSymbolsRange;
        public ICommand BrowseCommand => _browseCommand;
        public ICommand SaveCommand => _saveCommand;
        public ICommand LoadFromDiskCommand => _loadFromDiskCommand;
        public TypesViewModel TypesViewModel
        {
            get => _typesViewModel;
            set
            {
                _typesViewModel = value;
                NotifyOfPropertyChange(nameof(TypesViewModel));
            }
        }

        internal IEnumerable<IVersionableObjectNodeViewModel> SelectedNodes { get; private set; }
        internal IVersionableObjectNodeViewModel RootProject { get; private set; }
        /// <summary>
        /// Starts as the number of selected nodes and can be overwritten; the save command reads it
        /// through its delegate.
        /// </summary>
        public int AllObjectsCount { get; set; }
        public bool ShowInfoMessage
        {
            get
            {
                // True when the attribute-and-type map for the current context is null or empty.
                if (string.IsNullOrEmpty(AttrsAndTypesMap.GetMap(_context)))
                    return true;
                return false;
            }
        }

        internal void StartExport()
        {
            // A new exporter is built on each call from the services captured in the constructor,
            // with a fresh HtmlCreator each time.
            _projectExporter = CrearteExporter(_multiSelectManager, _context, _connectionListener, new HtmlCreator(), _dialogService, _exceptionListener, _contextSortingService);
            _saveCommand.ExportProject(_projectExporter, SelectedNodes, RootProject);
        }


        private void SetUpSecretFilesCheckBox(IEnumerable<IVersionableObjectNodeViewModel> selectedNodes)
        {
            // All returns true for an empty selection, so no nodes is treated like an all-secret
            // selection and locks the checkbox. Otherwise the user can toggle it.
            if (selectedNodes.All(n => n.IsSecret))
            {
                IncludeSecretFiles = true;
                EnabledIncludeSecretFiles = false;
                return;
            }
            EnabledIncludeSecretFiles = true;
        }


        private IProjectExporter CrearteExporter(IMultiSelectManager multiSelectManager, IContextWrapper context, IConnectionListener connectionListener, IHtmlCreator htmlCreator, IDialogService dialogService, IExceptionListener exceptionListener, INodeSortingService nodeSortingService)
        {
            var exportFactory = new ProjectExportGostCreator();
            return exportFactory.Create(multiSelectManager, context, connectionListener, htmlCreator, dialogService, exceptionListener, nodeSortingService);
        }
        void Browse()
        {
            string initialDirectory;

            // Comparing with `== true` treats both cancel (false) and null as "keep the current
            // path".
            if (_dialogService.ShowOpenDirectoryDialog(string.Empty, SelectedPath, out initialDirectory) == true)
                SelectedPath = initialDirectory;
        }

        void LoadFromDisk()
        {
            var extensions = string.Empty;
            // The filter uses the "description|patterns" form, with one entry covering the listed
            // image extensions.
            extensions += $"{Resources.OpenDocumentGraphicFiles} (*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp)|*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp";
            string hint = Resources.OpenDocumentGraphicFiles;
            List<string> fileNames;
            // Single selection (false). If the returned list is empty, FirstOrDefault sets the
            // logo to null.
            if (_dialogService.ShowOpenFileDialog(hint, extensions, false, null, out fileNames) == true)
                SelectedLogo = fileNames.FirstOrDefault();
        }
    }
}
