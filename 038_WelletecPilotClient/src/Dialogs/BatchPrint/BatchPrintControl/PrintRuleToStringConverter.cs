/*
 * Formats a print rule as its format full name and printer full name joined by " — ", or as an
 * empty string when the value is not a FormatSettingsParams.
 */
using Welletec.Pilot.Theme.Tools;
using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    internal class PrintRuleToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value as FormatSettingsParams);
        }

        public string Convert(FormatSettingsParams rule)
        {
            return rule == null ? string.Empty : rule.FormatFullName + " — " + rule.PrinterFullName;
        }
    }
}
