/*
 * Holds the options for saving pages as images. The constructor sets the defaults: png format, the
 * desktop folder and the third quality entry. Browse replaces the folder only when the directory
 * dialog returns true. Save is enabled only while Errors is null or empty, and OnErrorsChanged
 * makes the command check that again. Saving just closes the view with true, leaving the caller to
 * read the chosen properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer;
using Microsoft.Practices.Prism.Commands;
using IDialogService = Welletec.Pilot.Client.IDialogService;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveFileDialog
{
    public class SaveAsImageDialogViewModel : PropertyChangedBase, IValidationErrorsHandler
    {
        private string _selectedQuality;
        private string _selectedPath;

        private readonly IEnumerable<string> _formats;
        private readonly DelegateCommand _browseCommand;
        private readonly DelegateCommand _saveCommand;
        private readonly IDialogService _dialogService;
        private bool _extractOriginalImages;
        /// <summary>
        /// Null counts the same as an empty dictionary, meaning there are no errors.
        /// </summary>
        public Dictionary<object, IList<string>> Errors { get; set; }
        public void OnErrorsChanged()
        {
             // Without this call the Save button would keep its old enabled state after validation
             // changes.
             _saveCommand.RaiseCanExecuteChanged();
        }

        public string SelectedPath
        {
            get { return _selectedPath; }
            set
            {
                _selectedPath = value;
                NotifyOfPropertyChange("SelectedPath");
            }
        }

        public string SelectedFormat { get; set; }
        public IEnumerable<string> Formats
        {
            get { return _formats; }
        }

        public List<string> QualityList { get; set; }
        public string SelectedQuality
        {
            get { return _selectedQuality; }
            set
            {
                // Null or empty falls back to "High", so restoring a missing setting still selects
                // a quality.
                _selectedQuality = string.IsNullOrEmpty(value) ? "High" : value;
                NotifyOfPropertyChange("SelectedQuality");
            }
        }

        public bool ExtractOriginalImages
        {
            get { return _extractOriginalImages; }
            set
            {
                _extractOriginalImages = value;
                NotifyOfPropertyChange("ExtractOriginalImages");
            }
        }
        public ICommand BrowseCommand
        {
            get { return _browseCommand; }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
        }

        public SaveAsImageDialogViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
            _browseCommand = new DelegateCommand(Browse);
            _saveCommand = new DelegateCommand(SaveAsync, CanSave);

            _formats = new List<string>{"png", "jpg", "tif", "bmp"};
            SelectedFormat = _formats.First();
            SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            QualityList = ImageQuality.GetList();
            // Needs at least three quality entries; with fewer, indexing 2 throws.
            SelectedQuality = QualityList[2];
            SelectedFormat = "png";
        }

        private bool CanSave()
        {
            return Errors == null || Errors.Count == 0;
        }
        private void SaveAsync()
        {
            base.CloseView(true);
        }

        private void Browse()
        {
            string fileName;
            // A null dialog result is treated like cancel, and SelectedPath keeps its value.
            if (_dialogService.ShowOpenDirectoryDialog(string.Empty, null, out fileName) ?? false)
                SelectedPath = fileName;
        }
    }
}
