/*
 * Validation rule for a decimal number within an optional range, reporting a format error before a
 * range error.
 */
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class DoulbeMinMaxValidationRule : ValidationRule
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
            var number = double.MinValue;
            // Any number style is accepted, in the supplied culture; a failed parse sets number to
            // 0, but isNumber already makes the result invalid.
            var isNumber = value != null && double.TryParse(value.ToString(), NumberStyles.Any, cultureInfo, out number);

            var isValidRange = true;
            // With no range set, any value that parses passes.
            if (this._validRange != null)
            {
                // Lower bound is exclusive and upper inclusive: with Minimum 0 and Maximum 10, "0"
                // fails and "10" passes.
                isValidRange = number > this._validRange.Minimum && number <= this._validRange.Maximum;
            }

            // A parse failure wins over a range failure in the message; valid input gets an empty
            // string.
            var errorString = !isNumber
                                 ? string.Format(Resources.WrongInputStringFormatString, Resources.DoubleStringExpected)
                                 : !isValidRange
                                       ? Properties.Resources.ThInputIntegerIsOutOfRange
                                       : string.Empty;



            return new ValidationResult(isNumber && isValidRange, errorString);
        }
        #endregion
    }
}
