/*
 * Validates text typed into a decimal field. Non-string or empty input passes, and any other text
 * must parse as a decimal.
 */
using Welletec.Pilot.VisualElements.Properties;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class DecimalOnlyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object oValue, CultureInfo cultureInfo)
        {
            if (!(oValue is string value))
                return ValidationResult.ValidResult;

            if (string.IsNullOrEmpty(value))
                return ValidationResult.ValidResult;

            if (!IsValid(value))
                return new ValidationResult(false,
                    string.Format(Resources.WrongInputStringFormatString, Resources.DoubleStringExpected));

            return ValidationResult.ValidResult;
        }

        public static bool IsValid(string value)
        {
            // Parses with the UI culture, not the culture passed to Validate. NumberStyles.Number
            // accepts group separators and a leading or trailing sign but no exponent, so "1e5"
            // fails.
            return decimal.TryParse(value, NumberStyles.Number, Thread.CurrentThread.CurrentUICulture, out var result);
        }
    }
}
