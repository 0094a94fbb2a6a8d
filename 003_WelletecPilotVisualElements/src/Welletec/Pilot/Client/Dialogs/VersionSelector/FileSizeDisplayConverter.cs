/*
 * Formats a byte count as text in binary units for one-way WPF binding. It divides by 1024 step by
 * step until the value is below 1024 of the next unit. Bytes and kilobytes are shown whole, while
 * megabytes and gigabytes get at most one decimal digit, taken from the remainder and written
 * after a comma.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Welletec.Pilot.VisualElements;

namespace Welletec.Pilot.Client.Dialogs.VersionSelector
{
    // inside the namespace, so that 038's Welletec.Pilot.Client.LocalizationResources does not hide it
    using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;
    public class FileSizeDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static object Convert(object value)
        {
            try
            {
                // Unboxing needs a boxed long, so any other value, including null or a boxed int,
                // throws, and the catch returns null.
                var file = (long) value;
                if (file < 1024)
                {
                    return ConvertToString(file, 0, LocalizationResources.Bytes);
                }
                var kb = file/1024;
                if (kb < 1024)
                {
                    return ConvertToString(kb, 0, LocalizationResources.Kilobytes);
                }
                var mb = kb/1024;
                if (mb < 1024)
                {
                    // Example: 1536 KB gives mb 1 and remainder 512, which is shown as 1,5
                    // followed by the megabyte label.
                    return ConvertToString(mb, kb%1024, LocalizationResources.Megabytes);
                }
                var gb = mb/1024;
                // Gigabytes is the last unit, so counts of 1024 GB or more stay in gigabytes.
                return ConvertToString(gb, mb%1024, LocalizationResources.Gigabytes);
            }
            catch
            {
                return null;
            }
        }

        private static string ConvertToString(long value, long subValue, string sizeName)
        {
            // Remainders under 100 of 1024, about a tenth of a unit, drop the decimal entirely;
            // the comma is fixed text and ignores the culture.
            if (subValue >= 100)
            {
                // The cap at 9 keeps one digit: a remainder of 1023 gives 9.99, which would
                // otherwise round to 10.
                return string.Format("{0},{1} {2}", value, Math.Min(Math.Round(subValue*10d/1024, MidpointRounding.AwayFromZero), 9), sizeName);
            }
            return string.Format("{0} {1}", value, sizeName);
        }
    }
}
