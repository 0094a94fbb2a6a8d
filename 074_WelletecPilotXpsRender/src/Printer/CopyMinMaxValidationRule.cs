/*
 * Copy-count range rule that checks only the digits in the input.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class CopyMinMaxValidationRule : IntMinMaxValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // First digit run only: "3 copies" yields "3"; no digits yields an empty string, which
            // the base parse rejects.
            var strValue = Regex.Match(value.ToString(), @"\d+").Value;
            return base.Validate(strValue, cultureInfo);
        }
    }
}
