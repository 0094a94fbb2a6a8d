/*
 * Produces the date shown for a permanent license, or "-" when the value is null or the license is
 * temporary.
 */
using System;
using System.Globalization;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Converters
{
    internal class LicenseUpdateToConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var license = value as License;
            if (license == null)
                return "-";
            if (license.IsTemporary)
                return "-";
            // A ValidTo of DateTime.MinValue shows the revoked text. Any other date uses the
            // current culture's "g" short date and time pattern, not the culture argument.
            return ((license.ValidTo == DateTime.MinValue) ? Resources.RevokedText : license.ValidTo.ToString("g"));
        }
    }
}
