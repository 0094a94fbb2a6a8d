namespace Welletec.Pilot.VisualElements.Tools
{
    using System;
    using System.Globalization;
    using Theme.Tools;
    using Properties;

    /// <summary>
    /// Конвертер для размера файла
    /// </summary>
    public class FileSizeDisplayConverter : BaseValueConverter
    {
        // 1024 bytes are 1 kilobyte
        // 1048576 bytes are 1 Megabyte (1,024*1,024)
        // 1 gigabyte (GB) is 1,073,741,824 bytes (1024^3), and 1 terabyte (1024^4) is 1,099,511,627,776 bytes.

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        /// <summary>
        /// Конвертирует значение
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Ковертированное значение</returns>
        public static object Convert(object value)
        {
            try
            {
                // Only a boxed long unboxes here. An int or any other box throws, and the catch
                // returns null.
                var fileSize = (long)value;

                // Units divide by 1024 with integer truncation. For example, 1536 bytes gives
                // kilobyte 1 and displays as "1 KB".
                if (fileSize < 1024) // MemoryOneKiloByte
                {
                    return ConvertToString(fileSize, 0, Resources.Bytes);
                }

                var kilobyte = fileSize / 1024;

                if (kilobyte < 1024) // MemoryOneMegaByte
                {
                    return ConvertToString(kilobyte, 0, Resources.Kilobytes);
                }

                var megabyte = kilobyte / 1024;

                if (megabyte < 1024) // MemoryOneGigaByte
                {
                    // The remainder in the lower unit becomes one decimal digit. 1536 KB gives
                    // megabyte 1 and remainder 512, and 512 * 10 / 1024 rounds to 5, so the result is
                    // "1,5 MB".
                    return ConvertToString(megabyte, kilobyte % 1024, Resources.Megabytes);
                }


                var gigabyte = megabyte / 1024;
                // Gigabytes are the top unit, so larger sizes still display as a gigabyte count.
                return ConvertToString(gigabyte, megabyte % 1024, Resources.Gigabytes);
            }
            catch
            {
                return null;
            }
        }

        private static string ConvertToString(long value, long subValue, string sizeName)
        {
            // Remainders below 100 drop the fraction entirely, so 1030 KB shows as "1 MB".
            return (subValue >= 100) ?
                string.Format("{0},{1} {2}", value, Math.Min(9d, Math.Round(subValue*10d/1024, MidpointRounding.AwayFromZero)), sizeName)
                : string.Format("{0} {1}", value, sizeName);
        }
    }
}
