/*
 * Validate rejects numerator text that holds a curly brace, and IsValid separately checks that
 * text parses as a decimal.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using Welletec.Pilot.ClientCore.Properties;

namespace Welletec.Pilot.ClientCore.ObjectCard.Numerator
{
    internal class EditNumeratorValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object oValue, CultureInfo cultureInfo)
        {
            var value = oValue as string;
            // Null, empty or non-string values pass.
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains("{") || value.Contains("}"))
                    return new ValidationResult(false, Resources.IncorrectModifiedNumeratorValue);
            }

            return ValidationResult.ValidResult;
        }

        public static bool IsValid(string value)
        {
            // Uses the thread's UI culture rather than the culture passed to Validate.
            return decimal.TryParse(value, NumberStyles.Number, Thread.CurrentThread.CurrentUICulture, out _);
        }
    }
}
