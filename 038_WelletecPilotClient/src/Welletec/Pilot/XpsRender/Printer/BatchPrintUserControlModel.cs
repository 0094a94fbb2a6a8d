/*
 * Drives batch print settings, where a saved print rule can be chosen instead of editing the
 * settings by hand. A rule carries a printer, a print ticket and settings. Choosing a rule applies
 * it to PrintSettings, while any manual change to the settings or to the print queue drops the
 * active rule again. The model tracks FormatChanged on the rules in PrintRules, removes rules that
 * no longer suit PaperSize, and refreshes the bindings of the active rule. SettingsString is a
 * summary that is recomputed only when UpdateSettings is called.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading.Tasks;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using Welletec.Pilot.XpsRender.Properties;
using PrintSettingsConverter = Welletec.Pilot.Client.BatchPrinting.PrintSettingsConverter;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class BatchPrintUserControlModel : PrintUserControlModel
    {
        public event EventHandler ActivePrintRuleChanged;

        /// <summary>
        /// Both this and the full-range string below come from PrintSettings. With 12 pages,
        /// DefaultPageRange is "1-12", the same value GetSettingsString compares UserPageRange
        /// against.
        /// </summary>
        public int PageCount { get { return PrintSettings.PageCount; } }

        /// <summary>
        /// All pages, as the settings pane writes them back when the user leaves a custom range.
        /// </summary>
        public string DefaultPageRange { get { return "1-" + PageCount; } }

        /// <summary>
        /// The page the preview shows, from 1.
        /// </summary>
        public int CurrentPage { get { return XpsPrintable.ViewPageNumber; } }

        private FormatSettingsParams _activePrintRule;
        /// <summary>
        /// Setting a non-null rule applies its printer, ticket and settings before listeners hear
        /// of it. Setting null only detaches the rule and leaves the current settings as they are.
        /// Either way, ActivePrintRuleChanged fires before the property change notification.
        /// </summary>
        public FormatSettingsParams ActivePrintRule
        {
            get { return _activePrintRule; }
            set
            {
                _activePrintRule = value;
                if (value != null)
                {
                    ApplyPrintRule();
                }
                var handler = ActivePrintRuleChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
                NotifyOfPropertyChange("ActivePrintRule");
            }
        }

        public string SettingsString { get; private set; }

        public BatchPrintUserControlModel(IPrintPreviewCreator previewCreator, IPrintSender printSender, IThreeStateCheckBoxHandler threeStateCheckBoxHandler, IContextThreadDispatcher dispatcher, bool supportsVectorPrinting, IPrintStateNotifier printStateNotifier = null)
            : base(previewCreator, printSender, threeStateCheckBoxHandler, dispatcher, supportsVectorPrinting, printStateNotifier)
        {
            IsSingleDocPrinting = false;
            // Defaults are set before the handler below is attached, so they never count as a
            // manual change that would clear a rule.
            PrintSettings.SetDefault();
            NullActiveRuleText = Welletec.Pilot.VisualElements.Properties.Resources.SelectionNone;
            PrintSettings.SettingsChangedManuallyEvent += OnSettingsChangedManually;
        }

        /// <summary>
        /// SettingsString is not kept up to date on its own; callers invoke this after changes to
        /// refresh the summary and its binding.
        /// </summary>
        public void UpdateSettings()
        {
            SettingsString = GetSettingsString();
            NotifyOfPropertyChange("SettingsString");
        }

        public override PrintQueue CurrentPrintQueue
        {
            get { return PrintSettings.CurrentPrintQueue; }
            set
            {
                // Changing the queue through the property counts as a manual choice and clears the
                // active rule.
                SetCurrentPrintQueue(value, true);
            }
        }

        /// <summary>
        /// ApplyPrintRule calls this with isManual false, so selecting a rule's printer does not
        /// clear that same rule.
        /// </summary>
        public void SetCurrentPrintQueue(PrintQueue value, bool isManual = false)
        {
            PrintSettings.CurrentPrintQueue = value;
            NotifyOfPropertyChange("CurrentPrintQueue");
            NotifyOfPropertyChange("IsSettingsEnabled");

            // The notifier is optional and may be null.
            if (_printStateNotifier != null)
            {
                _printStateNotifier.NotifyCanPrint(true);
            }
            
            if (isManual)
            {
                ActivePrintRule = null;
            }
        }

        /// <summary>
        /// Without a rule, the summary is the converter's description of the settings. With a rule,
        /// it is the rule name, plus the copy count when above one, plus the page range when it
        /// differs from the full range and the page count is not zero. Example: rule "Draft" with 3
        /// copies, 10 pages and range "2-5" gives "Draft", then " &lt;Copies text&gt; 3; ", then "
        /// &lt;Pages text&gt; 2-5; ".
        /// </summary>
        private string GetSettingsString()
        {
            var sb = new StringBuilder();
            if (ActivePrintRule == null)
            {
                sb.Append(PrintSettingsConverter.Convert(PrintSettings));
            }
            else
            {
                sb.Append(ActivePrintRule.Name);
                if (PrintSettings.CopyCount > 1)
                {
                    sb.AppendFormat(" {0} {1}; ", Resources.Copies, PrintSettings.CopyCount);
                }
                if (PrintSettings.UserPageRange != "1-" + PrintSettings.PageCount && PrintSettings.PageCount != 0)
                {
                    sb.AppendFormat(" {0} {1}; ", Resources.Pages, PrintSettings.UserPageRange);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Keeps FormatChanged subscriptions matched to the collection: removed rules are unhooked
        /// and added rules are hooked.
        /// </summary>
        private void PrintRulesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (notifyCollectionChangedEventArgs.OldItems != null)
            {
                foreach (var rule in notifyCollectionChangedEventArgs.OldItems.OfType<FormatSettingsParams>())
                {
                    rule.FormatChanged -= PrintRuleOnFormatChanged;
                }
            }

            if (notifyCollectionChangedEventArgs.NewItems != null)
            {
                foreach (var rule in notifyCollectionChangedEventArgs.NewItems.OfType<FormatSettingsParams>())
                {
                    rule.FormatChanged += PrintRuleOnFormatChanged;
                }
            }
        }

        private void PrintRuleOnFormatChanged(object sender, EventArgs eventArgs)
        {
            var rule = sender as FormatSettingsParams;
            if (rule == null)
            {
                return;
            }

            // A rule whose changed format no longer fits the current paper size is taken out of
            // PrintRules, and the removal raises CollectionChanged, which unhooks it. With no
            // PaperSize set, no rule is removed here.
            if (PaperSize != null && !PrinterMasterLoader.IsRuleSuitable(rule, PaperSize))
            {
                PrintRules.Remove(rule);
                return;
            }

            // The active rule's reference does not change, so bindings would not refresh on their
            // own. Setting the field to null and back raises two notifications that force them to.
            // The field is used instead of the setter, so the rule is not applied again and
            // ActivePrintRuleChanged does not fire.
            if (rule == ActivePrintRule)
            {
                var tmp = _activePrintRule;
                _activePrintRule = null;
                NotifyOfPropertyChange("ActivePrintRule");
                _activePrintRule = tmp;
                NotifyOfPropertyChange("ActivePrintRule");
                UpdateSettings();
            }
        }

        private ObservableCollection<FormatSettingsParams> _printRules = new ObservableCollection<FormatSettingsParams>();
        public ObservableCollection<FormatSettingsParams> PrintRules
        {
            get { return _printRules; }
            // Handlers move from the old collection and its rules to the new ones. An active rule
            // absent from the new collection is cleared through the setter, which raises
            // ActivePrintRuleChanged. Assigning null only unhooks the old collection and keeps the
            // active rule.
            set
            {
                if (_printRules != null)
                {
                    _printRules.CollectionChanged -= PrintRulesOnCollectionChanged;
                    _printRules.ForEach(p => p.FormatChanged -= PrintRuleOnFormatChanged);
                }

                _printRules = value;

                if (_printRules != null)
                {
                    _printRules.CollectionChanged += PrintRulesOnCollectionChanged;
                    _printRules.ForEach(p => p.FormatChanged += PrintRuleOnFormatChanged);
                    if (!_printRules.Contains(ActivePrintRule))
                    {
                        ActivePrintRule = null;
                    }
                }

                NotifyOfPropertyChange("PrintRules");
            }
        }

        public PaperSize PaperSize { get; set; }

        /// <summary>
        /// The helper is prepared for the target queue before the page interval is read. With no
        /// print sender the result is null rather than a task, so callers must check it.
        /// </summary>
        public Task<string> PrintAsync(PrintQueue printQueue)
        {
            PrintSettings.PrintHelper.PrintPrepare(printQueue);
            var interval = GetPageInterval();
            return _printSender == null ? null : _printSender.PrintAsync(PrintSettings, interval, printQueue);
        }

        public string GetPageFormats(System.Collections.Generic.IList<PaperSizeEx> pages)
        {
            return PrintSettings.GetPagesFormats(pages, GetPageInterval());
        }

        /// <summary>
        /// An empty name keeps the current selection. Matching uses exact, case-sensitive equality
        /// on FullName, and when nothing matches, SetSavedPrinter receives null.
        /// </summary>
        public void SelectPrinterByName(string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
            {
                return;
            }

            var printer = PrintersList.FirstOrDefault(p => p.FullName.Equals(printerName));
            if (printer != null)
            {
                // for zero print ticket bug fix
                printer.UserPrintTicket = ZeroPrintTicketFix.GetPrintTicket(PrintSettings.PrintHelper.UserPrintTicketStream);
            }
            SetSavedPrinter(printer);
        }

        /// <summary>
        /// Selects the rule's printer first, matched by exact full name, so a printer that is not
        /// in the list becomes a null queue. Then it applies the rule's print ticket when it has
        /// one, and last its settings.
        /// </summary>
        private void ApplyPrintRule()
        {
            SetCurrentPrintQueue(PrintersList.FirstOrDefault(p => p.FullName.Equals(_activePrintRule.PrinterFullName)), false);

            if (_activePrintRule.PrintSettings.GetUserPrintTicketStream() != null )
            {
                SetPrintTicket(_activePrintRule.SavablePrintSettings.UserPrintTicketStream);
            }
            
            PrintSettings.ApplySettings(_activePrintRule.PrintSettings);
        }

        /// <summary>
        /// Any edit the user makes to the settings detaches them from the rule they came from.
        /// </summary>
        private void OnSettingsChangedManually(object sender, EventArgs eventArgs)
        {
            ActivePrintRule = null;
        }
    }
}
