/*
 * Validation rule for an integer within an optional range; CopyMinMaxValidationRule builds on it
 * after extracting digits.
 */
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class IntMinMaxValidationRule : ValidationRule
    {
        #region Private fields

        private IntRangeChecker _validRange;
        #endregion
        #region Properties

        public IntRangeChecker ValidRange
        {
            get
            {
                return this._validRange;
            }
            set
            {
                this._validRange = value;
            }
        }
        #endregion
        #region Methods

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)            
        {
            var number = int.MinValue;
            // Parses with the default integer style and the current culture, not the supplied one;
            // a failed parse sets number to 0, but isNumber keeps the result invalid.
            var isNumber = value != null && int.TryParse(value.ToString(), out number);

            var isValidRange = true;
            if (this._validRange != null)
            {
                // Exclusive minimum, inclusive maximum: with Minimum 1 and Maximum 99, "1" fails
                // while "2" and "99" pass; with no range, any integer passes.
                isValidRange = number > this._validRange.Minimum && number <= this._validRange.Maximum;
            }

            // The format message takes precedence; valid input gets an empty error string.
            var errorString = !isNumber
                                 ? string.Format(Resources.WrongInputStringFormatString, Resources.IntegerStringExpceted)
                                 : !isValidRange
                                       ? Properties.Resources.ThInputIntegerIsOutOfRange
                                       : string.Empty;



            return new ValidationResult(isNumber && isValidRange, errorString);
        }
        #endregion
    }
}
