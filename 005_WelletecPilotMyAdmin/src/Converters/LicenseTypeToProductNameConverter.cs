/*
 * Maps a numeric license type to its product name for display, using LicenseProducts.
 */
using System;
using System.Globalization;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Converters
{
    internal class LicenseTypeToProductNameConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed int, or the cast throws.
            return LicenseProducts.GetProductName((int)value);
        }
    }
}
