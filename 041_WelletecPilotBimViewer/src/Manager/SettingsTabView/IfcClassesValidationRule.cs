/*
 * Checks text typed as a semicolon-separated list of IFC class names: each non-blank entry must
 * match an IfcType member, ignoring case, and the error message names the first entry that does
 * not.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Properties;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    class IfcClassesValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var splittedIFCClasses = ((string)value)
                                     .Split(new[] { ';' });
            foreach (var ifcString in splittedIFCClasses)
            {
                // Blank entries, such as the one after a trailing ';', are skipped.
                if (!string.IsNullOrWhiteSpace(ifcString) &&
                    !Enum.TryParse<IfcType>(ifcString, ignoreCase: true, out _))
                    return new ValidationResult(false, string.Format(Resources.InvalidIfcCalssesFormat, ifcString));
            }

            return ValidationResult.ValidResult;
        }
    }
}
