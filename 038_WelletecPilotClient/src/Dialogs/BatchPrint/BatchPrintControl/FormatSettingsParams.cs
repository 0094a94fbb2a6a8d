/*
 * Presents one print rule to the batch print grid by combining a saved SavablePrintSettings record
 * with an optional live PrintSettings object. Reads of name, size and settings string come from
 * the saved record. Edits write back into it and raise property-change notifications plus
 * FormatChanged. SavablePrintSettings has to be assigned before PrintSettings, because assigning
 * PrintSettings immediately copies its settings string into the saved record. Once live settings
 * are attached, their UpdateSettingsString and ChangeProperties events keep the saved settings
 * string and the displayed printer name current.
 */
using System;
using System.Text;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public class FormatSettingsParams : PropertyChangedBase
    {
        private bool _isEnabled;
        private PrintSettings _printSettings;
        private SavablePrintSettings _savablePrintSettings;
        /// <summary>
        /// Raised after the settings string, the name, or the size of a custom format changes, so
        /// listeners can react to the rule's new format.
        /// </summary>
        public EventHandler FormatChanged;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(nameof(IsEnabled));
            }
        }

        public PrintSettings PrintSettings
        {
            get { return _printSettings; }
            set
            {
                // Handlers are attached only when no live settings were held yet, and both events
                // share one handler.
                if (_printSettings == null)
                {
                    value.UpdateSettingsString += PrintSettingsOnUpdateSettingsString;
                    value.ChangeProperties += PrintSettingsOnUpdateSettingsString;
                }
              
                    _printSettings = value;
                NotifyOfPropertyChange(nameof(PrintSettings));
                // Runs the handler once right away so the saved settings string matches the newly
                // assigned settings.
                PrintSettingsOnUpdateSettingsString(value, EventArgs.Empty);
            }
        }

        public void Update()
        {
            NotifyOfAllPropertiesChanged();
        }

        /// <summary>
        /// Copies the live settings string into the saved record and refreshes the two properties
        /// that depend on it.
        /// </summary>
        private void PrintSettingsOnUpdateSettingsString(object sender, EventArgs eventArgs)
        {
            _savablePrintSettings.SettingsString = _printSettings.SettingsString;
            NotifyOfPropertyChange(nameof(PrinterFullName));
            NotifyOfPropertyChange(nameof(SettingsString));
            FormatChanged?.Invoke(this, EventArgs.Empty);
        }
        public string FormatFullName
        {
            get
            {
                var sb = new StringBuilder();
                // With no name, the first-page format text is shown instead, followed by a dash
                // and the size built from Width and Height through PageSizeStringFormat.
                if (string.IsNullOrEmpty(_savablePrintSettings.Name))
                {
                    sb.Append(_savablePrintSettings.FirstPageFormat);
                }
                sb.Append(_savablePrintSettings.Name);
                sb.Append(" — ");
                sb.Append(String.Format(Welletec.Pilot.XpsRender.Properties.Resources.PageSizeStringFormat, MillimetreConverter.FromDpiToMm(_savablePrintSettings.Width), MillimetreConverter.FromDpiToMm(_savablePrintSettings.Height)));
                return sb.ToString();
            }
        }

        public SavablePrintSettings SavablePrintSettings
        {
            set
            {
                _savablePrintSettings = value;
                NotifyOfPropertyChange(nameof(SavablePrintSettings));
            }
            get { return _savablePrintSettings; }
        }

        public string PrinterFullName
        {
            // Prefers the printer of the live settings and falls back to the saved record while
            // none are attached.
            get { return _printSettings != null ? _printSettings.PrinterFullName : _savablePrintSettings.PrinterFullName; }
        }

        public string SettingsString
        {
            get { return _savablePrintSettings.SettingsString; }
        }

        public string UniversalFormatSize
        {
            get
            {
                // Orders the sides smallest first so portrait and landscape give the same key:
                // Width 1000, Height 500 and Width 500, Height 1000 both become a 500 by 1000 size
                // before conversion.
                var minSize = Math.Min(_savablePrintSettings.Width, _savablePrintSettings.Height);
                var maxSize = Math.Max(_savablePrintSettings.Width, _savablePrintSettings.Height);

                var universalFormatSize =
                    new System.Windows.Size(MillimetreConverter.ToMm(minSize), MillimetreConverter.ToMm(maxSize));

                return
                    universalFormatSize.ToString(System.Globalization.CultureInfo.InvariantCulture); // use '.' for decimals
            }
        }

        public string Name
        {
            get { return SavablePrintSettings.Name; }
            set
            {
                SavablePrintSettings.Name = value;
                NotifyOfPropertyChange(nameof(Name));
                // Update raises change notifications for every property, so FormatFullName and the
                // grid row refresh too.
                Update();

                FormatChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Width
        {
            get { return SavablePrintSettings.Width; }
            set
            {
                SavablePrintSettings.Width = value;
                NotifyOfPropertyChange(nameof(FormatFullName));
                NotifyOfPropertyChange(nameof(UniversalFormatSize));

                // For custom formats the first-page format text is rebuilt from the current Width
                // and Height so it follows manual edits, while standard formats keep their paper
                // name.
                if (SavablePrintSettings.IsCustom)
                {
                    SavablePrintSettings.FirstPageFormat = string.Format(Welletec.Pilot.XpsRender.Properties.Resources.PageSizeStringFormat, MillimetreConverter.FromDpiToMm(Width), MillimetreConverter.FromDpiToMm(Height));
                    FormatChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int Height
        {
            get { return SavablePrintSettings.Height; }
            set
            {
                SavablePrintSettings.Height = value;
                NotifyOfPropertyChange(nameof(FormatFullName));
                NotifyOfPropertyChange(nameof(UniversalFormatSize));
                // Same rebuild as in Width, using the updated Height.
                if (SavablePrintSettings.IsCustom)
                {
                    SavablePrintSettings.FirstPageFormat = string.Format(Welletec.Pilot.XpsRender.Properties.Resources.PageSizeStringFormat, MillimetreConverter.FromDpiToMm(Width), MillimetreConverter.FromDpiToMm(Height));
                    FormatChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public override string ToString()
        {
            // Joins enable state, full format name, printer and settings string with dashes.
            return $"{IsEnabled}-{FormatFullName}-{PrinterFullName}-{SettingsString}";
        }
    }
}
