/*
 * A WPF validation rule that accepts null, empty strings and strings made only of ASCII letters,
 * digits, underscore and '#'. Any other input gets a localized error message.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin
{
    class LatinValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value as string;
            // The pattern is anchored at both ends, so every character must match: "ab_1" passes,
            // but "ab c" fails on the space.
            var regexp = new Regex(@"^[a-zA-Z0-9_#]+$");
            if (string.IsNullOrEmpty(stringValue) || regexp.IsMatch(stringValue))
                return ValidationResult.ValidResult;

            return new ValidationResult(false, Properties.Resources.StringMustContainOnlyLatinСharacters);
        }
    }
}
