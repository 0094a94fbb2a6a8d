/*
 * Inserts a line break after each quote-comma pair, so a text like "a","b" shows one item per line
 * in a tooltip. The value must be a non-null string, or the cast or Replace throws.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools.Converters
{
    public class SplitChangesStringToToolTip : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((string) value).Replace("\",", "\",\n");
        }
    }
}
