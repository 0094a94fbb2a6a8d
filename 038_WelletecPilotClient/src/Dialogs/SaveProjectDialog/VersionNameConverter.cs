/*
 * One-way WPF converter that turns a VersionNames value into its display string; any other input,
 * null included, throws NotSupportedException, and ConvertBack always throws, so bindings must not
 * write back.
 */
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Versions;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    public class VersionNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is VersionNames))
            {
                throw new NotSupportedException();
            }
            return VersionNameToRepresentationString.ToRepresentationString((VersionNames)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
