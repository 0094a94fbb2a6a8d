/*
 * Converts a sequence of file names into one string joined by "; ", e.g. {"a.pdf", "b.pdf"} gives
 * "a.pdf; b.pdf"; any other value, null included, becomes null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    internal class JoinFileNamesConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IEnumerable<string> fileNames))
            {
                return null;
            }

            return string.Join("; ", fileNames);
        }
    }
}
