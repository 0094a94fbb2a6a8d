/*
 * Reports whether the handler has any non-empty error list; a null handler or null lists count as
 * no errors.
 */
using System.Linq;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools
{
    public static class ValidationErrorsHandlerExtensions
    {
        public static bool HasValidationErrors(this IValidationErrorsHandler handler)
        {
            return handler?.Errors.Any(x => x.Value?.Any() == true) == true;
        }
    }
}
