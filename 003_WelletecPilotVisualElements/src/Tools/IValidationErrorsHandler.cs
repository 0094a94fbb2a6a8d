/*
 * Holds validation messages per element, keyed by the element, plus a notification after each
 * update.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Tools
{
    public interface IValidationErrorsHandler
    {
        Dictionary<object, IList<string>> Errors { get; }
        void OnErrorsChanged();
    }
}
