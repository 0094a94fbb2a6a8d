/*
 * Turns a bound license record into a localized state label. Corruption is checked before expiry,
 * so a record that is both corrupted and expired shows as invalid.
 */
using System;
using System.Globalization;
using System.Windows;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.MyAdmin.Converters
{
    internal class LicenseDataToLicenseStateConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a LicenseDataEx, null included, also gets the invalid label.
            return value is LicenseDataEx licenseData
                ? licenseData.IsCorrupted
                    ? Resources.LicenseStateInvalid
                    : licenseData.IsExpired
                        ? Resources.LicenseStateExpired
                        : Resources.LicenseStateValid
                : (Object)Resources.LicenseStateInvalid;
        }
    }
}
