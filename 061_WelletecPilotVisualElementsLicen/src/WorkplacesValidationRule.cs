/*
 * Accepts input only when it is non-null and parses as an integer of zero or more: "-3" fails with
 * NumberLessThenOne, and "abc" fails with the formatted wrong-format message.
 */
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElementsLicense
{
  public class WorkplacesValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      int workplaces = 0;
      var canParseString = value != null && int.TryParse(value.ToString(), out workplaces);
      var morezero = workplaces >= 0;

      var message = !canParseString
         ? string.Format(Resources.WrongInputStringFormatString, Resources.IntegerStringExpceted)
         : Resources.NumberLessThenOne;

      return new ValidationResult(morezero && canParseString, message);
    }
  }
}
