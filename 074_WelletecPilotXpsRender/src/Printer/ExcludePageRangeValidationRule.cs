/*
 * Validates an optional list of pages to exclude against the upper bound of ValidRange.
 */
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.XpsRender.Printer.Common;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class ExcludePageRangeValidationRule : ValidationRule
    {
        public IntRangeChecker ValidRange { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var excludeString = value as string;

            // Null, empty or non-string values count as nothing excluded and pass.
            if (string.IsNullOrEmpty(excludeString))
                return ValidationResult.ValidResult;
            
            // ValidRange must be set here; its Maximum serves as the page count.
            return PagesPrintOrder.Validate(excludeString, ValidRange.Maximum)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, Properties.Resources.WrongRangeFormat);
        }
    }
}
