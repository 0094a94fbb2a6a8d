/*
 * A WPF validation rule that accepts text parsing as a number within inclusive bounds. Non-string
 * and empty values pass, so an empty field is never flagged.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    internal class DoubleValidationRule : ValidationRule
    {
        /// <summary>
        /// These initializers are always overwritten by the only constructor.
        /// </summary>
        private readonly double _min = Double.MinValue;
        private readonly double _max = Double.MaxValue;

        public DoubleValidationRule(double min, double max)
        {
            _min = min;
            _max = max;
        }
        
        public override ValidationResult Validate(object oValue, CultureInfo cultureInfo)
        {
            if (!(oValue is string value))
            {
                return ValidationResult.ValidResult;
            }

            if (string.IsNullOrEmpty(value))
            {
                return ValidationResult.ValidResult;
            }

            if (!IsValid(value))
            {
                // The message is formatted with the bounds, so the user sees the allowed range.
                return new ValidationResult(false, string.Format(Resources.InvalidToleranceFormat, _min, _max));
            }

            return ValidationResult.ValidResult;
        }

        public bool IsValid(string value)
        {
            // Parsing uses the current thread culture rather than the cultureInfo argument.
            // NumberStyles.Number allows a sign and thousands separators but no exponent. With
            // bounds 0 and 90, "45" passes and "90.5" fails.
            if (double.TryParse(value, NumberStyles.Number, System.Threading.Thread.CurrentThread.CurrentCulture, out var tolerance))
            {
                return tolerance >= _min && tolerance <= _max;
            }

            return false;
        }
    }
}
