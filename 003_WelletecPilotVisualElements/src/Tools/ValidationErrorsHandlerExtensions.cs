/*
 * True when the handler is non-null and at least one element has a non-empty message list. Null or
 * empty lists do not count, and a null Errors dictionary throws.
 */
using System.Linq;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class ValidationErrorsHandlerExtensions
    {
        public static bool HasValidationErrors(this IValidationErrorsHandler handler)
        {
            return handler != null && handler.Errors.Any(x => x.Value != null && x.Value.Any());
        }
    }
}
