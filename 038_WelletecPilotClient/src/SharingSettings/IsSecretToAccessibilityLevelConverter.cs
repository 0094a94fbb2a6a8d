/*
 * Converts a nullable "is secret" flag into one of the two shared accessibility levels and
 * converts a chosen level back into that flag.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.SharingSettings
{
    internal class IsSecretToAccessibilityLevelConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isSecretObj = value as bool?;
            // Null, a non-bool value or false all give Public; only true gives Secret.
            if (isSecretObj == null || !isSecretObj.Value)
                return DisplayAccessibilityLevels.Public;
            return DisplayAccessibilityLevels.Secret;
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = value as DisplayAccessibilityLevel;
            // Any value that is not a level, including null, is rejected with an exception.
            if (!(value is DisplayAccessibilityLevel))
            {
                throw new ArgumentException("value");
            }
            // Compares by reference, so only the shared Secret instance gives true.
            return ReferenceEquals(model, DisplayAccessibilityLevels.Secret);
        }
    }
}
