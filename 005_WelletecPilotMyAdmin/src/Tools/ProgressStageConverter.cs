/*
 * Multi-value converter, usable directly in XAML as a markup extension, that joins a stage name, a
 * worked size and a total size into one progress line.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.MyAdmin.Tools
{
    class ProgressStageConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The bindings are read by position as stage, worked, total; a value of another type,
            // including a boxed int, becomes null and counts as missing.
            var stage = values[0] as string;
            var workedSize = values[1] as long?;
            var totalSize = values[2] as long?;

            if (stage != null)
            {
                // A lifted comparison with null is false, so a missing size skips the branch.
                // Example: "Copy", 5, 10 gives "Copy: 5/10", and "Copy", 5, 0 gives "Copy: 5
                // checked".
                if (workedSize > 0 && totalSize > 0)
                {
                    return string.Format("{0}: {1}/{2}", stage, workedSize, totalSize);
                }

                if (workedSize > 0)
                {
                    return string.Format("{0}: {1} checked", stage, workedSize);
                }

                return stage;
            }

            if (workedSize > 0 && totalSize > 0)
            {
                return string.Format("{0}/{1} checked", workedSize, totalSize);
            }

            if (workedSize > 0)
            {
                return string.Format("{0} checked", workedSize);
            }

            // Returned when there is no stage and no positive worked size.
            return "...";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[0];
        }
    }
}
