/*
 * View model behind the print rules grid. It builds the quality, standard paper format and printer
 * lists, creates a PrinterMasterLoader that owns the rule collection, and exposes create, clone,
 * delete, import and export commands on a toolbar. Selecting a rule initializes it through the
 * loader and subscribes to its live print settings, so each property change saves the print queue.
 * Choosing a standard format copies its paper size and name into the selected rule, while choosing
 * none marks the rule custom. Commands whose availability depends on the selection or rule count
 * are re-checked after changes that affect them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using Welletec.Pilot.XpsRender.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public class PrinterMasterViewModel : PropertyChangedBase
    {
        private readonly IDialogService _dialogService;
        private readonly ObservableCollection<IToolbarItem> _toolbarItems;
        private FormatSettingsParams _selectedSetting;
        private Format _selectedStandardFormat;
        /// <summary>
        /// File dialog filter shared by import and export.
        /// </summary>
        private string _xmlFilter = "XML | *.xml";
        private IEnumerable<PrintQueue> _printerList;

        /// <summary>
        /// Raised after a rule is removed so the view can move focus back to the grid.
        /// </summary>
        public EventHandler RuleDeleted;

        public PrinterMasterViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
            PrintHelper = new PrintHelper();

            QualityList = ImageQuality.GetList();

            StandardFormats = PaperSizeHelper.GetFormateList().Select(p => new Format(p)).ToList();

            PrintersList = PrintSettings.GetRealPrinterCollection();

            // Starts on the first standard format, so the format list must not be empty.
            _selectedStandardFormat = StandardFormats.First();

            // The loader gets the same printer collection that is exposed as PrintersList.
            PrintMasterLoader = new PrinterMasterLoader(PrintersList, dialogService);

            CreatePrintRuleCommand = new DelegateCommand(CreateFormat)
            {
                Icon = Icons.Instance.PlusIcon,
                Caption = Resources.CreateFormat
            };
            ClonePrintRuleCommand = new DelegateCommand(CloneFormat, CanClone)
            {
                Icon = Icons.Instance.CloneIcon,
                Caption = Resources.CloneFormat
            };
            DeletePrintRuleCommand = new DelegateCommand(DeleteFormat, CanDelete)
            {
                Icon = Icons.Instance.RecycleBinIcon,
                Caption = Resources.RemoveFormat
            };
            ImportPrintRulesCommand = new DelegateCommand(ImportPrintRules)
            {
                Icon = Icons.Instance.OpenFolderIcon,
                Caption = Resources.ImportPrintRules
            };
            ExportPrintRulesCommand = new DelegateCommand(ExportPrintRules, CanExportPrintRules)
            {
                Icon = Icons.Instance.SaveIcon,
                Caption = Resources.ExportPrintRules
            };

            _toolbarItems = new ObservableCollection<IToolbarItem>();
            FillToolbar(new ToolbarBuilder(_toolbarItems));
        }

        public List<string> QualityList { get; set; }
        public IList<Format> StandardFormats { get; set; }
        public DelegateCommand CreatePrintRuleCommand { get; private set; }
        public DelegateCommand ClonePrintRuleCommand { get; private set; }
        public DelegateCommand DeletePrintRuleCommand { get; private set; }
        public DelegateCommand ImportPrintRulesCommand { get; private set; }
        public DelegateCommand ExportPrintRulesCommand { get; private set; }

        public IEnumerable<PrintQueue> PrintersList
        {
            get { return _printerList; }
            set
            {
                _printerList = value;
                NotifyOfPropertyChange(nameof(PrintersList));
            }
        }

        public ObservableCollection<IToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
        }

        public PrinterMasterLoader PrintMasterLoader { get; }

        public FormatSettingsParams SelectedSetting
        {
            get { return _selectedSetting; }
            set
            {
                if (value != null)
                {
                    // The previous rule's handler is detached before switching, but only when it
                    // has a current print queue.
                    if (_selectedSetting?.PrintSettings?.CurrentPrintQueue != null)
                    {
                        _selectedSetting.PrintSettings.ChangeProperties -= PrintSettingsOnChangeProperties;
                    }
                    // The ChangeProperties handler is attached to the rule returned by Initialize,
                    // so each property change of its print settings saves that rule's print queue.
                    _selectedSetting = PrintMasterLoader.Initialize(value);
                    _selectedSetting.PrintSettings.ChangeProperties += PrintSettingsOnChangeProperties;
                    // Custom rules have no matching standard format; otherwise the format whose
                    // paper name equals FirstPageFormat is picked, or null if none matches.
                    if (_selectedSetting.SavablePrintSettings.IsCustom)
                        _selectedStandardFormat = null;
                    else
                    {
                        _selectedStandardFormat = StandardFormats.FirstOrDefault(f => f.PaperSize.PaperName.Equals(_selectedSetting.SavablePrintSettings.FirstPageFormat));
                    }

                }
                // The field ends up holding the passed value, and null clears the selection
                // without touching handlers.
                _selectedSetting = value;

                NotifyOfPropertyChange(nameof(SelectedStandardFormat));
                NotifyOfPropertyChange(nameof(SelectedSetting));


                // Clone and delete need a selection, so their availability is re-checked.
                ClonePrintRuleCommand.RaiseCanExecuteChanged();
                DeletePrintRuleCommand.RaiseCanExecuteChanged();
            }
        }

        private void PrintSettingsOnChangeProperties(object sender, EventArgs eventArgs)
        {
            PrintMasterLoader.SavePrintQueue(_selectedSetting);
        }

        public Format SelectedStandardFormat
        {
            get { return _selectedStandardFormat; }
            set
            {
                // Requires a selected rule. A standard format writes its width, height and paper
                // name into the saved settings and names the rule from the paper name via GetName,
                // while null makes the rule custom with a name based on NewString.
                _selectedStandardFormat = value;
                if (_selectedStandardFormat != null)
                {
                    // Writing the saved settings directly skips the Width and Height setters of
                    // FormatSettingsParams, so the final Update call does the refresh.
                    SelectedSetting.SavablePrintSettings.Width = _selectedStandardFormat.PaperSize.Width;
                    SelectedSetting.SavablePrintSettings.Height = _selectedStandardFormat.PaperSize.Height;
                    SelectedSetting.SavablePrintSettings.FirstPageFormat = _selectedStandardFormat.ToString();
                    SelectedSetting.Name = PrintMasterLoader.GetName(_selectedStandardFormat.ToString());
                }
                else
                {
                    SelectedSetting.Name = PrintMasterLoader.GetName(VisualElements.Properties.Resources.NewString);
                }
                // IsCustom follows whether a standard format was chosen.
                SelectedSetting.SavablePrintSettings.IsCustom = _selectedStandardFormat == null;
               
                NotifyOfPropertyChange(nameof(SelectedStandardFormat));
                SelectedSetting.Update();
            }
        }

        public PrintHelper PrintHelper { get; set; }

        private void FillToolbar(ToolbarBuilder builder)
        {

            // Buttons appear in the order added: create, clone and remove, a separator, then
            // import and export.
            builder.AddButtonItem("tbiCreateFormat")
                .WithCommand(CreatePrintRuleCommand);

            builder.AddButtonItem("tbiCloneFormat")
                .WithCommand(ClonePrintRuleCommand);

            builder.AddButtonItem("tbiRemoveFormat")
                .WithCommand(DeletePrintRuleCommand);

            builder.AddSeparator();

            builder.AddButtonItem("tbiImportPrintRules")
                .WithCommand(ImportPrintRulesCommand);

            builder.AddButtonItem("tbiExportPrintRules")
                .WithCommand(ExportPrintRulesCommand);
        }

        public void SaveFormats()
        {
            PrintMasterLoader.Save();

        }
        

        private void CreateFormat()
        {
            // The new rule becomes the selection, and export is re-checked because the rule count
            // changed.
            var newFormat = PrintMasterLoader.CreateFormat(); 
            SelectedSetting = newFormat;
            ExportPrintRulesCommand.RaiseCanExecuteChanged();
        }

        private void DeleteFormat()
        {
            // Removes the selected rule from the loader's list, re-checks export since the count
            // fell, then raises RuleDeleted so the view focuses the grid.
            PrintMasterLoader.PrintRules.Remove(SelectedSetting);
            ExportPrintRulesCommand.RaiseCanExecuteChanged();
            RuleDeleted?.Invoke(this, EventArgs.Empty);

        }

        private bool CanDelete()
        {
            return SelectedSetting != null;
        }

        private void CloneFormat()
        {
            // The clone comes from the loader and is selected at once, which also initializes it
            // through the SelectedSetting setter.
            var newSetting = PrintMasterLoader.CloneFormat(SelectedSetting);
            SelectedSetting = newSetting;
        }

        private bool CanClone()
        {
            return SelectedSetting != null;
        }

        private void ExportPrintRules()
        {
            string fileName;
            // Suggests PrintRules.xml and writes the rules only when the dialog returns true; a
            // cancel or null result does nothing.
            if (_dialogService.ShowSaveFileDialog("PrintRules.xml", string.Empty, out fileName, _xmlFilter, Client.Properties.Resources.SaveAs) == true)
            {
                PrintMasterLoader.SavePrintRulesTo(fileName);
            }
        }

        private bool CanExportPrintRules()
        {
            // Export is offered only when at least one rule exists.
            return PrintMasterLoader.PrintRules.Count > 0;
        }

        private void ImportPrintRules()
        {
            List<string> fileNames;
            if (_dialogService.ShowOpenFileDialog(Client.Properties.Resources.OpenExistingDocumentDialogCaption, _xmlFilter, false, null, out fileNames) == true)
            {
                // Only the first chosen file is imported, and an empty list returns without
                // changes.
                var fileName = fileNames.FirstOrDefault();
                if (fileName == null)
                    return;

                PrintMasterLoader.ImportPrintRules(fileName);
                // Import can change the rule count, so export availability is re-checked.
                ExportPrintRulesCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
