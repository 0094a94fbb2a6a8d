/*
 * A WPF validation rule that accepts text that is empty or parses as a 64-bit integer. A failure
 * carries a message built from two localized resources.
 */
using Welletec.Pilot.VisualElements.Properties;
using System.Globalization;
using System.Windows.Controls;

namespace Welletec.Pilot.ClientCore
{
    public class LongOnlyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that isn't a string becomes null through the as cast and is therefore
            // accepted.
            return !IsValid(value as string) ? 
                new ValidationResult(false, string.Format(Resources.WrongInputStringFormatString, Resources.IntegerStringExpceted)) :
                ValidationResult.ValidResult;
        }

        public static bool IsValid(string value, out long result)
        {
            // Null or empty input counts as valid and yields 0.
            if (string.IsNullOrEmpty(value))
            {
                result = 0;
                return true;
            }

            // Text such as "12a", or a number beyond long's range, makes TryParse fail.
            return long.TryParse(value, out result);
        }

        public static bool IsValid(string value)
        {
            return IsValid(value, out long _);
        }
    }
}
