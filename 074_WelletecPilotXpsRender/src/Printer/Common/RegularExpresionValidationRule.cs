/*
 * Validation rule that removes spaces from the value's text and matches the rest against the
 * Expresion pattern, e.g. "1 - 3" is tested as "1-3". A mismatch fails with ErrorMessage, and a
 * null value returns null.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
  class RegularExpresionValidationRule : ValidationRule
  {
    public string Expresion { get; set; }
    public string ErrorMessage { get; set; }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      ValidationResult res = null;
      if (value != null)
      {
        var r = new Regex(Expresion);
        var mactch = r.IsMatch(value.ToString().Replace(" ", string.Empty));
        res = new ValidationResult(mactch, mactch ? null : ErrorMessage);
      }

      return res;
    }
  }
}
