/*
 * Validates an edited numerator value: text that contains either curly brace is rejected with a
 * localized message, while null, empty or non-string input passes. A separate static helper tests
 * whether text parses as a decimal number.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Numerator
{
    using LocalizationResources = Welletec.Pilot.ClientCore.LocalizationResources;
    class EditNumeratorValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object oValue, CultureInfo cultureInfo)
        {
            var value = oValue as string;
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains("{") || value.Contains("}"))
                {
                    return new ValidationResult(false, LocalizationResources.IncorrectModifiedNumeratorValue);
                }
            }
            return new ValidationResult(true, null);
        }

        public static bool IsValid(string value)
        {
            decimal decim;
            // Parsing uses the current UI culture, not the culture given to Validate, so
            // separators and the result can differ by user language.
            return decimal.TryParse(value, NumberStyles.Number, Thread.CurrentThread.CurrentUICulture, out decim);
        }
    }
}
