/*
 * Keeps the print rules in a file in the local application folder. The constructor reads the file
 * and wraps each stored SavablePrintSettings in a FormatSettingsParams. Initialize later builds
 * the live PrintSettings for a rule, once, from those stored values, and SavePrintQueue copies the
 * live values back. Save and SavePrintRulesTo always copy every rule back before writing, so edits
 * made in the live settings reach the file. Lookups by paper size initialize the rules they
 * return; creating, cloning and importing initialize their rules as they add them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Xml.Serialization;
using Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;

namespace Welletec.Pilot.Client.BatchPrinting
{
    /// <summary>
    /// Loads, keeps and stores the print rules of the printer master and finds the rules for a paper size.
    /// </summary>
    public class PrinterMasterLoader : IPrinterMaster
    {
        private const string PrintRulesFileName = "PrintRules.xml";

        private readonly List<PrintQueue> _printersList;
        private readonly IDialogService _dialogService;

        public PrinterMasterLoader(IEnumerable<PrintQueue> printersList, IDialogService dialogService)
        {
            // A null printer list becomes an empty one, so the lookups in Initialize never see
            // null.
            _printersList = printersList?.ToList() ?? new List<PrintQueue>();
            _dialogService = dialogService;
            // A missing or unreadable file gives an empty rule list instead of an error; the
            // stored rules are not initialized yet.
            PrintRules = new ObservableCollection<FormatSettingsParams>(Load(PrintRulesFilePath).Select(s => new FormatSettingsParams { SavablePrintSettings = s }));
        }

        public ObservableCollection<FormatSettingsParams> PrintRules { get; }

        private static string PrintRulesFilePath => Path.Combine(SpecialDirectoryProvider.LocalApplicationFolder, PrintRulesFileName);

        /// <summary>
        /// A rule suits a paper of its size in either orientation.
        /// </summary>
        public static bool IsRuleSuitable(FormatSettingsParams rule, PaperSize paperSize)
        {
            if (rule?.SavablePrintSettings == null || paperSize == null)
                return false;

            // Orientation is ignored: a rule of 297 x 210 against a paper of 210 x 297 gives min
            // 210 = 210 and max 297 = 297, so it suits.
            return Math.Min(rule.Width, rule.Height) == Math.Min(paperSize.Width, paperSize.Height) &&
                   Math.Max(rule.Width, rule.Height) == Math.Max(paperSize.Width, paperSize.Height);
        }

        public List<FormatSettingsParams> GetFormatSettingsForPaperName(PaperSize paperSize)
        {
            // Every matching rule goes through Initialize, so live settings are created only on
            // the first lookup.
            return PrintRules.Where(r => IsRuleSuitable(r, paperSize)).Select(Initialize).ToList();
        }

        public FormatSettingsParams GetEnabledPrintRuleForPaperName(PaperSize paperSize)
        {
            // Returns null when no rule of that size is enabled.
            return GetFormatSettingsForPaperName(paperSize).FirstOrDefault(r => r.IsEnabled);
        }

        /// <summary>
        /// Gives the rule its live print settings, made from the stored ones, once.
        /// </summary>
        public FormatSettingsParams Initialize(FormatSettingsParams rule)
        {
            // An initialized rule is returned as is, so repeated lookups keep the user's edits to
            // the live settings.
            if (rule.PrintSettings != null)
                return rule;

            var savable = rule.SavablePrintSettings;
            var settings = new PrintSettings();
            settings.SetDefault();
            settings.SetPrintList(_printersList);
            // The printer is found by exact full name; when none matches, the queue stays null and
            // neither the stored ticket nor the printer-specific preparation gets a queue.
            settings.CurrentPrintQueue = _printersList.FirstOrDefault(p => p.FullName.Equals(savable.PrinterFullName));
            // The stored ticket is XML text, turned back into bytes as UTF-8 before parsing.
            if (!string.IsNullOrEmpty(savable.UserPrintTicketStream) && settings.CurrentPrintQueue != null)
                settings.CurrentPrintQueue.UserPrintTicket = ZeroPrintTicketFix.GetPrintTicket(new MemoryStream(Encoding.UTF8.GetBytes(savable.UserPrintTicketStream)));
            settings.PrintHelper.PrintPrepare(settings.CurrentPrintQueue);
            settings.NeedFitToPaper = savable.NeedFitToPaper;
            settings.NeedAutoRotateAndCenter = savable.NeedAutoRotateAndCenter;
            settings.NeedAutoSelectPaperSource = savable.NeedAutoSelectPaperSource;
            settings.NeedPrintAsImage = savable.NeedPrintAsImage;
            // An empty quality keeps the default, as does a CopyCount of 0 or less in the next
            // step.
            if (!string.IsNullOrEmpty(savable.SelectedQuality))
                settings.SelectedQuality = savable.SelectedQuality;
            if (savable.CopyCount > 0)
                settings.CopyCount = savable.CopyCount;
            rule.IsEnabled = savable.IsEnabled;
            rule.PrintSettings = settings;
            return rule;
        }

        /// <summary>
        /// Stores the printer, its ticket and the flags of the rule's live settings.
        /// </summary>
        public void SavePrintQueue(FormatSettingsParams rule)
        {
            // A rule without live settings keeps its stored values unchanged.
            if (rule?.PrintSettings == null)
                return;

            var settings = rule.PrintSettings;
            var savable = rule.SavablePrintSettings;
            // Another printer chosen: its ticket is the one kept for the rule.
            if (savable.PrinterFullName != settings.PrinterFullName)
                settings.PrintHelper.PrintPrepare(settings.CurrentPrintQueue);
            savable.PrinterFullName = settings.PrinterFullName;
            savable.UserPrintTicketStream = settings.GetUserPrintTicketStream();
            // Unset (null) flags are stored as false.
            savable.NeedFitToPaper = settings.NeedFitToPaper ?? false;
            savable.NeedAutoRotateAndCenter = settings.NeedAutoRotateAndCenter ?? false;
            savable.NeedAutoSelectPaperSource = settings.NeedAutoSelectPaperSource ?? false;
            savable.NeedPrintAsImage = settings.NeedPrintAsImage ?? false;
            savable.SelectedQuality = settings.SelectedQuality;
            savable.CopyCount = settings.CopyCount;
            savable.SettingsString = settings.SettingsString;
        }

        /// <summary>
        /// The name itself, or with the first free number after it.
        /// </summary>
        public string GetName(string name)
        {
            // Numbering starts at 2: with "A4" and "A4 2" taken, GetName("A4") returns "A4 3".
            var names = new HashSet<string>(PrintRules.Select(r => r.Name));
            if (!names.Contains(name))
                return name;

            var i = 2;
            while (names.Contains(name + " " + i))
                i++;
            return name + " " + i;
        }

        public FormatSettingsParams CreateFormat()
        {
            // First throws InvalidOperationException when the format list has no entry named A4.
            var size = PaperSizeHelper.GetFormateList().First(p => p.PaperName == "A4");
            var rule = new FormatSettingsParams
            {
                SavablePrintSettings = new SavablePrintSettings
                {
                    Id = Guid.NewGuid(),
                    Width = size.Width,
                    Height = size.Height,
                    FirstPageFormat = size.PaperName,
                    CopyCount = 1,
                    Name = GetName(size.PaperName)
                }
            };
            // The rule returned is the same instance that was added, already initialized.
            PrintRules.Add(Initialize(rule));
            return rule;
        }

        public FormatSettingsParams CloneFormat(FormatSettingsParams source)
        {
            // Saving first makes the copy take the source's current live edits, not its last
            // stored state.
            SavePrintQueue(source);
            var copy = Copy(source.SavablePrintSettings);
            copy.Id = Guid.NewGuid();
            // The copy starts disabled, so cloning never leaves two enabled rules for one size.
            copy.IsEnabled = false;
            copy.Name = GetName(source.Name);
            var rule = new FormatSettingsParams { SavablePrintSettings = copy };
            PrintRules.Add(Initialize(rule));
            return rule;
        }

        /// <summary>
        /// Enabling a rule disables the other rules of its paper size.
        /// </summary>
        public void UncheckOtherRulesInGroup(FormatSettingsParams rule)
        {
            // The comparison is by reference, so only the given rule itself keeps its enabled
            // state.
            foreach (var other in PrintRules.Where(r => r != rule && r.UniversalFormatSize == rule.UniversalFormatSize))
            {
                other.IsEnabled = false;
            }
        }

        public void Save()
        {
            SavePrintRulesTo(PrintRulesFilePath);
        }

        public void SavePrintRulesTo(string fileName)
        {
            foreach (var rule in PrintRules)
            {
                // The live enabled flag is copied into the stored settings last, since
                // SavePrintQueue does not carry it.
                SavePrintQueue(rule);
                rule.SavablePrintSettings.IsEnabled = rule.IsEnabled;
            }

            // GetFullPath keeps a bare file name from yielding an empty directory name, which
            // CreateDirectory would reject.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            // File.Create overwrites an existing file.
            using (var stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(PrintRules)).Serialize(stream, new PrintRules { Rules = PrintRules.Select(r => r.SavablePrintSettings).ToList() });
            }
        }

        /// <summary>
        /// Adds the rules of the file; a rule already held (same id) is replaced.
        /// </summary>
        public void ImportPrintRules(string fileName)
        {
            try
            {
                // Read finishes before the loop starts, so a file that fails to deserialize leaves
                // the held rules as they were.
                foreach (var savable in Read(fileName))
                {
                    var held = PrintRules.FirstOrDefault(r => r.SavablePrintSettings.Id == savable.Id);
                    if (held != null)
                        PrintRules.Remove(held);
                    PrintRules.Add(Initialize(new FormatSettingsParams { SavablePrintSettings = savable }));
                }
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer wraps parse failures in InvalidOperationException, so the inner
                // message is the one shown.
                _dialogService.ShowError(e.InnerException?.Message ?? e.Message);
            }
        }

        private static List<SavablePrintSettings> Load(string fileName)
        {
            if (!File.Exists(fileName))
                return new List<SavablePrintSettings>();

            try
            {
                return Read(fileName);
            }
            catch (InvalidOperationException)
            {
                // Unreadable XML is treated like a missing file: no rules.
                return new List<SavablePrintSettings>();
            }
        }

        private static List<SavablePrintSettings> Read(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                var rules = (PrintRules)new XmlSerializer(typeof(PrintRules)).Deserialize(stream);
                // An empty root or a null rule list gives an empty list.
                return rules?.Rules ?? new List<SavablePrintSettings>();
            }
        }

        private static SavablePrintSettings Copy(SavablePrintSettings s)
        {
            // Every field is copied, including Id; CloneFormat gives the copy a new Id afterwards.
            return new SavablePrintSettings
            {
                IsEnabled = s.IsEnabled,
                IsCustom = s.IsCustom,
                UserPrintTicketStream = s.UserPrintTicketStream,
                FirstPageFormat = s.FirstPageFormat,
                Width = s.Width,
                Height = s.Height,
                PrinterFullName = s.PrinterFullName,
                SettingsString = s.SettingsString,
                NeedFitToPaper = s.NeedFitToPaper,
                NeedAutoRotateAndCenter = s.NeedAutoRotateAndCenter,
                NeedAutoSelectPaperSource = s.NeedAutoSelectPaperSource,
                NeedPrintAsImage = s.NeedPrintAsImage,
                SelectedQuality = s.SelectedQuality,
                CopyCount = s.CopyCount,
                Name = s.Name,
                Id = s.Id
            };
        }
    }
}
