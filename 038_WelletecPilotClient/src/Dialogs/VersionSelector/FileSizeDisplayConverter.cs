/*
 * Formats a byte count for WPF bindings as text in bytes, kilobytes, megabytes or gigabytes with
 * localized unit suffixes. Each step divides by 1024. The binding method forwards to a static
 * Convert that other code can call directly, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Dialogs.VersionSelector
{
    class FileSizeDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static object Convert(object value)
        {
            try
            {
                // Unboxing needs a boxed long exactly, so an int, a null or any other type throws,
                // and the catch returns null instead.
                var size = (long)value;
                if (size < 1024)
                {
                    return size.ToString("n0") + LocalizationResources.Bytes;
                }

                // For example, 1,536 bytes gives 1.5 and shows as 1.5 plus the kilobyte suffix;
                // number formatting uses the current thread culture, not the culture argument.
                var kb = size / 1024.0;
                if (kb < 1024)
                {
                    return kb.ToString("n1") + LocalizationResources.Kilobytes;
                }

                var mb = kb / 1024;
                if (mb < 1024)
                {
                    return mb.ToString("n1") + LocalizationResources.Megabytes;
                }

                var gb = mb / 1024;
                return gb.ToString("n1") + LocalizationResources.Gigabytes;
            }
            catch
            {
                return null;
            }
        }
    }
}
