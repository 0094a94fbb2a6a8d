/*
 * Holds the options of a dialog that saves a set of documents into a folder on disk, and runs that
 * save. InitAsync fills the annotation filter list, selects the first filter and only then
 * restores saved settings, so that a restored filter name can be matched. The switches for source
 * document, signatures, print version and annotations are views over mode fields, and each change
 * raises notifications for the whole group through NotifyOptionsChanged and re-evaluates
 * SaveCommand. SaveAsync stores the settings, builds FileSaverOptions, shows a progress dialog and
 * writes the documents, closing both dialogs whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.Controls.Dialogs.DialogService;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    public partial class SaveDocumentDialogViewModel: PropertyChangedBase, ISupportSettingsSerialization
    {
        /// <summary>
        /// The documents to write; their count sizes the progress dialog in SaveAsync.
        /// </summary>
        private readonly IReadOnlyList<IDocumentObject> _documents;

        private readonly IViewModelContext _viewModelContext;
        private readonly IMultiSelectManager _multiSelectManager;

        private string _selectedFolder;

        private ObservableCollection<IAnnotationFilterItem> _annotationFilters;
        private IAnnotationFilterItem _selectedFilter;
        private bool _saveAnnotations;

        /// <summary>
        /// _selectedSignSaveMode is the effective mode and may be DoNotSave, while _signatureFormat
        /// remembers the last real format; the setters only ever write non-DoNotSave values into
        /// _signatureFormat, so turning signatures back on can restore it.
        /// </summary>
        private SignSaveMode _selectedSignSaveMode;
        private SignSaveMode _signatureFormat;
        private RepresentationSaveMode _selectedOriginalRepresentationSaveMode;

        private RepresentationSaveMode _selectedPrintRepresentationSaveMode;
        private SaveIfExistingMode _selectedSaveIfExistingMode;
        private bool _openDestinationFolderAfterSaving;

        /// <summary>
        /// Shell call used by GetDownloadsPath to look up a known folder's path from its
        /// identifier.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

        /// <summary>
        /// AnnotationFilters must already hold a collection, because the loaded filters are added
        /// to it rather than replacing it.
        /// </summary>
        public async Task InitAsync()
        {
            var loader = new AsyncAnnotationFiltersLoader(_viewModelContext.Context, _viewModelContext.DialogService);
            var filters = await loader.LoadAsync();

            foreach (IAnnotationFilterItem filter in filters)
            {
                AnnotationFilters.Add(filter);
            }

            // Picks the first filter, or null when none were loaded; the Restore call below may
            // then replace it through SavedSelectedFilterName.
            SelectedFilter = AnnotationFilters.FirstOrDefault();

            // Runs last, so restored values override the defaults just set, and the saved filter
            // caption can be matched against the loaded filters.
            SettingsSerializer.Current.Restore(this);
        }

        [SerializableSetting]
        public string SelectedFolder
        {
            get => _selectedFolder;
            set
            {
                // The equality guard skips redundant change notifications.
                if (value == _selectedFolder)
                {
                    return;
                }

                _selectedFolder = value;
                NotifyOfPropertyChange(nameof(SelectedFolder));
            }
        }

        public bool SaveDocument
        {
            // Reads and writes SelectedOriginalRepresentationSaveMode, so setting it goes through
            // that setter and its NotifyOptionsChanged.
            get => SelectedOriginalRepresentationSaveMode == RepresentationSaveMode.Save;
            set => SelectedOriginalRepresentationSaveMode = value ? RepresentationSaveMode.Save : RepresentationSaveMode.DoNotSave;
        }

        public bool SaveSignatures
        {
            get => SelectedSignSaveMode != SignSaveMode.DoNotSave;
            // Turning signatures on restores the remembered format, e.g. choose
            // MergeIntoSingleFile, switch off, switch on, and the mode is MergeIntoSingleFile
            // again.
            set => SelectedSignSaveMode = value ? _signatureFormat : SignSaveMode.DoNotSave;
        }

        /// <summary>
        /// Offers only the real formats; DoNotSave is expressed through SaveSignatures instead.
        /// </summary>
        public IReadOnlyList<SignSaveMode> SignatureFormats { get; } = new[]
        {
            SignSaveMode.SaveAsSeparateFiles,
            SignSaveMode.MergeIntoSingleFile,
            SignSaveMode.WithAttachedGostSign,
        };

        [SerializableSetting]
        public SignSaveMode SignatureFormat
        {
            get => _signatureFormat;
            set
            {
                // Rejecting DoNotSave keeps the remembered format a real one.
                if (value == SignSaveMode.DoNotSave || value == _signatureFormat)
                {
                    return;
                }

                _signatureFormat = value;

                // While signatures are on, the new format also becomes the effective mode; while
                // they are off, it is only remembered. The field is written directly, and
                // NotifyOptionsChanged below reports both properties.
                if (SaveSignatures)
                {
                    _selectedSignSaveMode = value;
                }

                NotifyOptionsChanged();
            }
        }
        
        /// <summary>
        /// True only for attached GOST signatures on a saved source document; this mode turns off
        /// the print version and annotations.
        /// </summary>
        public bool IsAttachedSignatureMode => SaveDocument && SaveSignatures && SignatureFormat == SignSaveMode.WithAttachedGostSign;

        public bool CanSavePrintVersionAndAnnotations => !IsAttachedSignatureMode;

        public bool SavePrintVersion
        {
            // Reads false in attached mode even when the stored mode is Save, so the stored choice
            // reappears once that mode is left.
            get => SelectedPrintRepresentationSaveMode == RepresentationSaveMode.Save && CanSavePrintVersionAndAnnotations;
            set => SelectedPrintRepresentationSaveMode = value ? RepresentationSaveMode.Save : RepresentationSaveMode.DoNotSave;
        }

        public bool SaveAnnotations
        {
            // Masked the same way as SavePrintVersion: the raw flag survives attached mode and
            // shows again afterwards.
            get => _saveAnnotations && CanSavePrintVersionAndAnnotations;
            set
            {
                if (value == _saveAnnotations)
                {
                    return;
                }
                
                _saveAnnotations = value;
                NotifyOptionsChanged();
            }
        }

        [SerializableSetting]
        public bool SavedSaveAnnotations
        {
            get => _saveAnnotations;
            set => SaveAnnotations = value;
        }

        public ObservableCollection<IAnnotationFilterItem> AnnotationFilters
        {
            get => _annotationFilters;
            set
            {
                _annotationFilters = value;
                NotifyOfPropertyChange(nameof(AnnotationFilters));
            }
        }
        
        [SerializableSetting]
        public string SavedSelectedFilterName
        {
            get => SelectedFilter?.Caption;
            set
            {
                var filter = AnnotationFilters.FirstOrDefault(x => x.Caption == value);
                if (filter != null)
                {
                    SelectedFilter = filter;
                }
            }
        }

        public IAnnotationFilterItem SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                if (Equals(value, _selectedFilter))
                {
                    return;
                }

                _selectedFilter = value;
                NotifyOfPropertyChange(nameof(SelectedFilter));
                // The selection feeds IsAnnotationsSaved and so CanSave, hence the command
                // refresh.
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
        
        [SerializableSetting]
        public SignSaveMode SelectedSignSaveMode
        {
            get => _selectedSignSaveMode;
            set
            {
                if (value == _selectedSignSaveMode)
                {
                    return;
                }

                _selectedSignSaveMode = value;

                // Keeps the remembered format in step with any real mode, so the SignatureFormat
                // picker shows it.
                if (value != SignSaveMode.DoNotSave)
                {
                    _signatureFormat = value;
                }

                NotifyOptionsChanged();
            }
        }
        [SerializableSetting]
        public RepresentationSaveMode SelectedOriginalRepresentationSaveMode
        {
            get => _selectedOriginalRepresentationSaveMode;
            set
            {
                if (value == _selectedOriginalRepresentationSaveMode)
                {
                    return;
                }

                _selectedOriginalRepresentationSaveMode = value;
                NotifyOptionsChanged();
            }
        }

        [SerializableSetting]
        public RepresentationSaveMode SelectedPrintRepresentationSaveMode
        {
            get => _selectedPrintRepresentationSaveMode;
            set
            {
                if (value == _selectedPrintRepresentationSaveMode)
                {
                    return;
                }

                _selectedPrintRepresentationSaveMode = value;
                NotifyOptionsChanged();
            }
        }
        
        [SerializableSetting]
        public SaveIfExistingMode SelectedSaveIfExistingMode
        {
            get => _selectedSaveIfExistingMode;
            set
            {
                if (value == _selectedSaveIfExistingMode)
                {
                    return;
                }

                _selectedSaveIfExistingMode = value;
                NotifyOfPropertyChange(nameof(SelectedSaveIfExistingMode));
                // OverwriteExistingFiles derives from this mode, so it is reported too.
                NotifyOfPropertyChange(nameof(OverwriteExistingFiles));
            }
        }

        public bool OverwriteExistingFiles
        {
            get => SelectedSaveIfExistingMode == SaveIfExistingMode.Overwrite;
            // Clearing it always selects GenerateUniqueFileName; reading it is true only for
            // Overwrite.
            set => SelectedSaveIfExistingMode = value ? SaveIfExistingMode.Overwrite : SaveIfExistingMode.GenerateUniqueFileName;
        }

        [SerializableSetting]
        public bool OpenDestinationFolderAfterSaving
        {
            get => _openDestinationFolderAfterSaving;
            set
            {
                _openDestinationFolderAfterSaving = value;
                NotifyOfPropertyChange(nameof(OpenDestinationFolderAfterSaving));
            }
        }

        public DelegateCommand SaveCommand { get; }

        public DelegateCommand BrowseSelectedFolderCommand { get; }

        /// <summary>
        /// Every linked option is reported because the derived properties each read several mode
        /// fields; the null-conditional makes the command refresh a no-op while SaveCommand is
        /// unset.
        /// </summary>
        private void NotifyOptionsChanged()
        {
            NotifyOfPropertyChange(nameof(SelectedOriginalRepresentationSaveMode));
            NotifyOfPropertyChange(nameof(SelectedPrintRepresentationSaveMode));
            NotifyOfPropertyChange(nameof(SelectedSignSaveMode));
            NotifyOfPropertyChange(nameof(SignatureFormat));
            NotifyOfPropertyChange(nameof(SaveDocument));
            NotifyOfPropertyChange(nameof(SaveSignatures));
            NotifyOfPropertyChange(nameof(IsAttachedSignatureMode));
            NotifyOfPropertyChange(nameof(CanSavePrintVersionAndAnnotations));
            NotifyOfPropertyChange(nameof(SavePrintVersion));
            NotifyOfPropertyChange(nameof(SaveAnnotations));
            
            SaveCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Annotations count only with a selected filter, since its Caption and SearchString are
        /// passed to the saver.
        /// </summary>
        private bool IsAnnotationsSaved => SaveAnnotations && SelectedFilter != null;

        /// <summary>
        /// True when source files, the print version or filtered annotations will be written;
        /// signatures alone do not count, as they are sent only together with SaveDocument.
        /// </summary>
        private bool CanSave()
        {
            return SaveDocument || SavePrintVersion || IsAnnotationsSaved;
        }
        
        private void BrowseSelectedFolder()
        {
            // Only a true result replaces the folder; false or null keep the current one.
            if (_viewModelContext.DialogService.ShowOpenDirectoryDialog(string.Empty, SelectedFolder, out string folder) == true)
            {
                SelectedFolder = folder;
            }
        }

        private async Task SaveAsync()
        {
            // Settings are saved before any writing, so the choices persist even if the save
            // fails.
            SettingsSerializer.Current.Save(this);
            // Creates the folder and any missing parents, and does nothing if it already exists.
            Directory.CreateDirectory(SelectedFolder);

            // The sign mode is passed only when the source document is saved; otherwise DoNotSave
            // is sent, e.g. MergeIntoSingleFile with SaveDocument false yields DoNotSave.
            var options = new FileSaverOptions()
                .WithOverwrite(OverwriteExistingFiles)
                .WithSaveSourceFiles(SaveDocument)
                .WithSavePrintVersion(SavePrintVersion)
                .WithSignSaveMode(SaveDocument ? SelectedSignSaveMode : SignSaveMode.DoNotSave);

            if (IsAnnotationsSaved)
            {
                options.WithSaveAnnotationsFromFilter(SelectedFilter.Caption, SelectedFilter.SearchString);
            }

            // The progress total is the number of documents, e.g. 3 documents give a total of 3.
            var progressViewModel = new ProgressViewModel(_documents.Count, Resources.SaveDocument);

            _viewModelContext.DialogService.ShowStandaloneDialog(progressViewModel, DialogOptions.FixedSizeDialogOptions);
            // The try covers both saving and opening the folder, so the finally below runs when
            // either throws, and the exception still reaches the caller.
            try
            {
                await _multiSelectManager.DocumentFileSaveProvider.SaveToDiskAsync(_documents, SelectedFolder, options, progressViewModel, null);
                if (OpenDestinationFolderAfterSaving)
                {
                    _viewModelContext.DialogService.OpenFolderInExplorer(SelectedFolder);
                }
            }
            finally
            {
                ((IProgressListener)progressViewModel).CloseView(true);
                // Closes the progress dialog and this dialog on success and on failure alike.
                CloseView(true);
            }
        }

        public string UniqueName => nameof(SaveDocumentDialogViewModel);

        /// <summary>
        /// Default values are keyed by property name: the folder from GetDownloadsPath and saving
        /// the source document.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName[nameof(SelectedFolder)] = GetDownloadsPath();
            defaultValuesByName[nameof(SelectedOriginalRepresentationSaveMode)] = RepresentationSaveMode.Save;
        }

        /// <summary>
        /// Returns false for every stored value and version, leaving value unchanged.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        private static string GetDownloadsPath()
        {
            // Zero flags and a null token ask for the current user's path of the folder with this
            // identifier.
            SHGetKnownFolderPath(new Guid("374DE290-123F-4565-9164-39C4925E467B"), 0, IntPtr.Zero, out var path);
            return path;
        }

        /// <summary>
        /// Starts SaveAsync from a method that returns no task, so callers cannot await completion.
        /// </summary>
        private async void Save()
        {
            // Awaited so a failure is rethrown on the calling context instead of being lost.
            await SaveAsync();
        }

        private class DocumentFileName
        {
            public DocumentFileName(string name, bool canBeAttached)
            {
                Name = name;
                CanBeAttached = canBeAttached;
            }

            public string Name { get; }

            public bool CanBeAttached { get; }
        }
    }
}
