/*
 * Groups tags by their text, putting empty and missing values under the not-set caption.
 */
using Welletec.Pilot.Client.Properties;
using System;
using System.Linq;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Tasks.Utils
{
    /// <summary>
    /// Converter for tags with values "not set" (from empty value)
    /// </summary>
    internal class TagsGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a string also becomes null here and lands in the not-set group.
            var strValue = value as string;
            if(string.IsNullOrEmpty(strValue))
                return Welletec.Pilot.VisualElements.Properties.Resources.NotSet;

            return strValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
