/*
 * Turns a group name holding a serialized Size into a readable page format label, returning an
 * empty string when the name is missing or cannot be parsed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.BatchPrinting;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    internal class PageFormatesGroupNameConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var groupName = value as string;
            if (string.IsNullOrEmpty(groupName))
            {
                return string.Empty;
            }

            try
            {
                // Size.Parse throws on text it cannot read; the catch turns that into an empty
                // label instead of an exception during conversion.
                var size = Size.Parse(groupName);
                return GetFormatString(size);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToString", Justification = "Local culture is needed")]
        private string GetFormatString(Size? formatSize)
        {
            if (!formatSize.HasValue)
            {
                return string.Empty;
            }

            // Width and height are rounded to whole numbers with "f0", passed through
            // MillimetreConverter.ToDpi and compared exactly with each standard size, and the
            // first match supplies the paper name. Example: a group name of "210,297" gives "210"
            // and "297"; if a standard size matches, the label is its PaperName, " — ", then the
            // formatted dimensions, otherwise just the formatted dimensions.
            var standartSize = PaperSizeHelper.StandartSizes.FirstOrDefault(x =>
                      x.Width == MillimetreConverter.ToDpi(formatSize.Value.Width.ToString("f0")) &&
                      x.Height == MillimetreConverter.ToDpi(formatSize.Value.Height.ToString("f0")));
            if (standartSize != null)
            {
                return standartSize.PaperName + " — " + string.Format(Welletec.Pilot.XpsRender.Properties.Resources.PageSizeStringFormat, formatSize.Value.Width.ToString("f0"), formatSize.Value.Height.ToString("f0"));
            }
            return string.Format(Welletec.Pilot.XpsRender.Properties.Resources.PageSizeStringFormat, formatSize.Value.Width.ToString("f0"), formatSize.Value.Height.ToString("f0"));
        }
    }
}
