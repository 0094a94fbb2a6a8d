/*
 * Turns a culture name string into a CultureInfo for bindings, falling back to the current UI
 * culture when the name is null or empty.
 */
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Client.Tools
{
    public class CultureConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string culuteName = (string)value;

            if (string.IsNullOrEmpty(culuteName))
            {
                return CultureInfo.CurrentUICulture;
            }

            // A name that .NET does not recognise makes this constructor throw.
            return new CultureInfo(culuteName);
        }
    }
}
