/*
 * Turns a date into the caption of its date-range group. Missing dates and DateTime.MaxValue are
 * grouped under the not-set caption.
 */
using Welletec.Pilot.Client.Controls.Search.Tools;
using Welletec.Pilot.Client.Properties;
using System;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Tasks.Utils
{
    /// <summary>
    /// Converter for date time with values in "Filter contol range"
    /// </summary>
    internal class DatesRangeGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var date = value as DateTime?;
            if (!date.HasValue || date.Value == DateTime.MaxValue)
                return Welletec.Pilot.VisualElements.Properties.Resources.NotSet;

            // DatesRangeLimits maps the date to a range, then to that range's text.
            var rangeResult = DatesRangeLimits.RangeToString(DatesRangeLimits.GetRange(date.Value));

            // Captions of up to two characters are returned unchanged. Longer ones get an
            // upper-case first letter, so "abc" becomes "Abc".
            if (string.IsNullOrEmpty(rangeResult) || rangeResult.Length <= 2)
                return rangeResult;

            return char.ToUpper(rangeResult[0]) + rangeResult.Substring(1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
