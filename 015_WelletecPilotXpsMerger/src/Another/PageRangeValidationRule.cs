/*
 * Validation rule that checks a bound value against the Expresion regex after stripping spaces, so
 * "1 - 3" is tested as "1-3". A failing match carries ErrorMessage.
 */
namespace Welletec.Pilot.XpsMerger.Another
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Windows.Controls;

    internal class PageRangeValidationRule : ValidationRule
    {
        public string Expresion { get; set; }
        public string ErrorMessage { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = null;
            // A null value returns a null result rather than a ValidationResult.
            if (value != null)
            {
                var reg = new Regex(Expresion);
                var isMatch = reg.IsMatch(value.ToString().Replace(" ", string.Empty));
                result = new ValidationResult(isMatch, isMatch ? null : ErrorMessage);
            }

            return result;
        }
    }
}
