using System;
using System.Globalization;
using System.Windows.Controls;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// Validation rule that only allows an integer greater than or equal to the minimum value.
    /// </summary>
    public class NumberValidationRule : ValidationRule
    {
        /// <summary>
        /// Gets or sets the minimum value that the integer is allowed to have.
        /// </summary>
        public Int32? MinimumNumber { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int page;
            // Null or non-integer input is reported as a range-format error, not as out of range.
            if (value == null || !Int32.TryParse(value.ToString(), out page))
                return new ValidationResult(false, Properties.Resources.WrongRangeFormat);

            // Only allow integers greater than or equal to the minimum.
            if (MinimumNumber != null)
            {
                // The minimum is inclusive, unlike the min/max rules above.
                if (page < MinimumNumber)
                    return new ValidationResult(false, Properties.Resources.ThInputIntegerIsOutOfRange);
                return new ValidationResult(true, null);
            }
            return new ValidationResult(true, null);
        }
    }
}
