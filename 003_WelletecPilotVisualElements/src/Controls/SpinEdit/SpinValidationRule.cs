/*
 * Validates spin edit text as an integer within optional bounds, accepting null or empty input and
 * returning localized messages for unparsable or out-of-range values.
 */
using System.Globalization;
using System.Windows.Controls;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SpinEdit
{
    public class SpinValidationRule: ValidationRule
    {
        /// <summary>
        /// A null bound leaves that side open, and the error message then shows int.MaxValue or
        /// int.MinValue.
        /// </summary>
        public int? Maximum { get; set; }
        public int? Minimum { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null)
            {
                string input = value.ToString();
                if (string.IsNullOrEmpty(input))
                {
                    return ValidationResult.ValidResult;
                }

                int val;

                // Parsing ignores cultureInfo; overflowing input such as 99999999999 fails here
                // and gets the format message, not the range one.
                if (int.TryParse(input, out val))
                {
                    int maxValue = Maximum ?? int.MaxValue;
                    int minValue = Minimum ?? int.MinValue;
                    // Bounds are inclusive: with Minimum 0 and Maximum 10, 10 passes and 11 fails.
                    if ((val > maxValue) || (val < minValue))
                    {
                        return new ValidationResult(false, string.Format(LocalizationResources.IntegerRangeValidationErrorMessage, minValue, maxValue));
                    }
                }
                else
                {
                     return new ValidationResult(false, string.Format(LocalizationResources.WrongInputStringFormatString, LocalizationResources.IntegerStringExpceted));
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
