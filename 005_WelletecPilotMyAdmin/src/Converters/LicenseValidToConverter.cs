/*
 * Produces the date shown for a temporary license, or "-" when the value is null or the license is
 * permanent.
 */
using System;
using System.Globalization;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Converters
{
    internal class LicenseValidToConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var license = value as License;
            if (license == null)
                return "-";
            // For a non-null license, only one of this converter and LicenseUpdateToConverter
            // shows a date.
            if (!license.IsTemporary)
                return "-";
            return (license.ValidTo == DateTime.MinValue) ? Resources.RevokedText : license.ValidTo.ToString("g");
        }
    }
}
