/*
 * Turns a reference-resolution error type and the offending reference into a localized message
 * built from the resource strings.
 */
using System;
using Welletec.Pilot.BimUtils.BimSearchService;
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    internal static class SearchSetUiHelper
    {
        public static string GetResolveReferencesErrorMessage(ResolveReferencesErrorType error, SearchSetReferenceExpressionState faultyReference)
        {
            switch (error)
            {
                case ResolveReferencesErrorType.CyclicalReference:
                    // The reference is inserted through string.Format, which uses its ToString.
                    return string.Format(Resources.HasCyclicalReferencesErrorMessage, faultyReference);
                case ResolveReferencesErrorType.SearchSetNotFound:
                    return string.Format(Resources.SearchSetNotFoundErrorMessage, faultyReference);
                case ResolveReferencesErrorType.SearchSetInvalid:
                    // A null reference means the root search set itself is invalid, so the message
                    // without a placeholder is used.
                    return faultyReference == null
                        ? Resources.RootSearchSetIsInvalid
                        : string.Format(Resources.ReferencedSearchSetIsInvalidErrorMessage, faultyReference);
                default:
                    // Any other error value throws instead of returning a message.
                    throw new InvalidOperationException("Unknown ResolveReferencesError");
            }
        }
    }
}
