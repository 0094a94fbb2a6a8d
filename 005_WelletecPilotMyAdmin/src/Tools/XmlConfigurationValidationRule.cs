/*
 * WPF validation rule that accepts empty text or text that parses as a single XML element, and
 * turns any parse failure into an invalid result with a message.
 */
using Welletec.Pilot.MyAdmin.Properties;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Welletec.Pilot.MyAdmin.Tools
{
    class XmlConfigurationValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var content = value as string;
            // Null, non-string and empty input all pass.
            if (string.IsNullOrEmpty(content))
                return ValidationResult.ValidResult;

            try
            {
                var element = XElement.Parse(content);
            }
            catch (ArgumentException e)
            {
                // An ArgumentException message is wrapped in a localized format string; any other
                // exception, such as an XmlException from malformed markup, passes its own message
                // through unchanged.
                var msg = string.Format(Resources.ReferenceBookConfigurationMissingParam, e.Message);
                return new ValidationResult(false, msg);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, e.Message);
            }

            return ValidationResult.ValidResult;
        }
    }
}
