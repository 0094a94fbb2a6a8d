/*
 * Validates text typed into a date field. Non-string and empty input pass, so a field can be
 * cleared. Any other text must parse as a DateTime, or a localized format error is returned.
 */
using Welletec.Pilot.VisualElements.Properties;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class DateTimeOnlyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object oValue, CultureInfo cultureInfo)
        {
            if (!(oValue is string value))
                return ValidationResult.ValidResult;
            if (string.IsNullOrEmpty(value))
                return ValidationResult.ValidResult;
            if (!IsValid(value))
                return new ValidationResult(false,
                    string.Format(Resources.WrongInputStringFormatString, Resources.DateTimeStringExpected));

            return ValidationResult.ValidResult;
        }

        public static bool IsValid(string value)
        {
            // TryParse uses the current culture, not the culture passed to Validate, and the
            // parsed value is discarded.
            return DateTime.TryParse(value, out var result);
        }
    }
}
