/*
 * Accepts input that is null, or whose text parses as an int within ValidRange's Minimum and
 * Maximum inclusive. Any other input fails with ValidRange.ErrorMessage. Example: with a range of
 * 1..100, "42" passes, while "150", "abc" and "" fail.
 */
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Theme.Themes.SharedResources
{
    public class TotalCountTextValidationRule : ValidationRule
    {
        /// <summary>
        /// Must be assigned before a non-null value is validated, because Validate reads it
        /// unconditionally in that case.
        /// </summary>
        public IntRangeChecker ValidRange { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value skips all checks and counts as valid.
            if (value != null)
            {
                int number;
                bool parsingSuccesful = int.TryParse(value.ToString(), out number);

                if (!parsingSuccesful || number < ValidRange.Minimum || number > ValidRange.Maximum)
                    return new ValidationResult(false, ValidRange.ErrorMessage);
            }
            return ValidationResult.ValidResult;
        }
    }
}
