/*
 * Validates a page range string against the document's page count.
 */
using System.Globalization;
using System.Windows.Controls;
using Welletec.Pilot.XpsRender.Printer.Common;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class PageRangeValidationRule : ValidationRule
    {

        public int PageCount { get; set; }
        

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Non-string values reach PagesPrintOrder.Validate as null; unlike the exclude rule,
            // empty input is not accepted up front.
            return PagesPrintOrder.Validate(value as string, PageCount) ? ValidationResult.ValidResult : new ValidationResult(false, Properties.Resources.WrongRangeFormat);
        }
    }
}
