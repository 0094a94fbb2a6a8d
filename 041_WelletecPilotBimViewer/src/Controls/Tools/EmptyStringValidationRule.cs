/*
 * Rejects null and any value whose ToString is empty, with the StringCanNotBeEmpty message.
 * Whitespace such as " " has length 1 and passes.
 */
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    public class EmptyStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null && value.ToString().Length > 0)
                return ValidationResult.ValidResult;

            return new ValidationResult(false, Resources.StringCanNotBeEmpty);
        }
    }
}
