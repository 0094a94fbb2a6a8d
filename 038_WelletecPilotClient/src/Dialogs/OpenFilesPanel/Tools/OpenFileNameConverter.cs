/*
 * One-way binding converter that shows only the file name of a path, for example "C:\docs\a.txt"
 * gives "a.txt". A value that is not a string gives null. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Dialogs.OpenFilesPanel.Tools
{
    internal class OpenFileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (s == null)
                return null;
            return Path.GetFileName(s);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
