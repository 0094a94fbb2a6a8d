/*
 * WPF validation rule that accepts a bound value when it is empty or parses as XML, and otherwise
 * fails with the error message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.Tools
{
    class AttribututeConfigurationValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)

        {
            // A value that is not a string becomes null here and so passes as valid.
            var s = value as string;
            if (String.IsNullOrEmpty(s))
            {
                return ValidationResult.ValidResult;
            }

            try
            {
                // The parsed element is discarded; only whether parsing throws matters.
                var xml = XElement.Parse(s);
            }
            catch (ArgumentException e)
            {
                // Only ArgumentException messages are wrapped in the localized format; other
                // exceptions report their raw message below.
                string errorMsg = String.Format(LocalizationResources.ReferenceBookConfigurationMissingParam, e.Message);
                return new ValidationResult(false, errorMsg);
            }
            catch (Exception exc)
            {
                return new ValidationResult(false, exc.Message);
            }

            return ValidationResult.ValidResult;
        }
    }
}
