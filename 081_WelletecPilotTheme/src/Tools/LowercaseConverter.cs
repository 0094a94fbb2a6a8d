/*
 * Lowercases string binding values with invariant culture rules, so the result does not vary with
 * the user's locale; null or non-string values give null.
 */
using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class LowercaseConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null)
                return null;

            return text.ToLowerInvariant();
        }
    }
}
