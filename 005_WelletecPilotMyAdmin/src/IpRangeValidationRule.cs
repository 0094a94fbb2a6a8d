/*
 * A WPF validation rule that accepts input only if IpRangeParser.ParseAllowedIp parses it without
 * throwing ArgumentException. On such an exception it fails with a localized message formatted
 * with the exception's ParamName.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.MyAdmin.Properties;

namespace Welletec.Pilot.MyAdmin
{
    public class IpRangeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value as string;

            try
            {
                var testValue = new IpRangeParser();
                // The parser's result is discarded; only whether an ArgumentException is thrown
                // matters. Other exception types are not caught here. A non-string value reaches
                // the parser as null because of the as-cast.
                testValue.ParseAllowedIp(stringValue, true);
            }
            catch (ArgumentException ex)
            {
                return new ValidationResult(false, string.Format(Resources.UnableToRecognizaIpRangeFormat, ex.ParamName));
            }

            return ValidationResult.ValidResult;
        }
    }
}
