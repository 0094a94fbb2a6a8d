/*
 * Passes null, empty text and integers within Minimum..Maximum, and fails anything else; an unset
 * bound falls back to the matching int limit.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls.SpinEdit
{
    public class SpinValidationRuleBase : ValidationRule
    {
        public int? Maximum { get; set; }

        public int? Minimum { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null)
            {
                var valueStr = value.ToString();
                if (string.IsNullOrEmpty(valueStr))
                {
                    return ValidationResult.ValidResult;
                }
                if (int.TryParse(valueStr, out var intValue))
                {
                    var max = Maximum ?? int.MaxValue;
                    var min = Minimum ?? int.MinValue;
                    if (intValue > max || intValue < min)
                    {
                        // With Minimum 1 and Maximum 5, "7" fails with "1 .. 5"; an unset bound
                        // shows its int limit in the message.
                        return new ValidationResult(false, string.Format(RangeErrorFormatString, min, max));
                    }
                }
                else
                {
                    return new ValidationResult(false, ParseErrorString);
                }
            }
            return ValidationResult.ValidResult;
        }

        /// <summary>
        /// Both messages are virtual so subclasses can supply their own texts; the default parse
        /// error is empty.
        /// </summary>
        public virtual string RangeErrorFormatString { get; } = "{0} .. {1}";

        public virtual string ParseErrorString { get; } = string.Empty;
    }
}
