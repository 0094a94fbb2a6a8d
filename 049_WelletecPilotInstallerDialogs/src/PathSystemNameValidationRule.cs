/*
 * A WPF validation rule that accepts an empty value, or a rooted path with no invalid characters
 * that Path.GetFullPath can normalize. Each rejection carries a message from
 * LocalizationResources.
 */
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace Welletec.Pilot.Installer.Dialogs
{
    /// <summary>
    /// ValidationRule для проверки системного имени пути
    /// </summary>
    public class PathSystemNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var path = value as string;

            // Null, empty, and non-string values (which "as" turns into null) all pass.
            if (string.IsNullOrEmpty(path))
                return ValidationResult.ValidResult;

            if (path.IndexOfAny(Path.GetInvalidPathChars()) != -1)
                return new ValidationResult(false, LocalizationResources.StringContainsIncorrectSymbols);

            try
            {
                // A rooted path such as C:\Pilot passes, while a relative one such as Pilot\bin is
                // rejected.
                if (!Path.IsPathRooted(path))
                    return new ValidationResult(false, LocalizationResources.StringIsNotInCorrectFormat);

                // The result is discarded; the call only serves to throw on paths it cannot
                // normalize, which the catch reports as wrong format.
                Path.GetFullPath(path);
            }
            catch
            {
                return new ValidationResult(false, LocalizationResources.StringIsNotInCorrectFormat);
            }

            return ValidationResult.ValidResult;
        }
    }
}
