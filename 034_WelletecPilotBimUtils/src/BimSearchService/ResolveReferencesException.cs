/*
 * Carries the reason a search set's references could not be resolved, along with the reference
 * that caused it. A null reference is allowed only for SearchSetInvalid, which the executor raises
 * before any reference is examined.
 */
using System;
using Welletec.Pilot.BimUtils.BimSearchService;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public class ResolveReferencesException : Exception
    {
        public ResolveReferencesErrorType Type { get; }
        public SearchSetReferenceExpressionState FaultyReference { get; }

        public ResolveReferencesException(ResolveReferencesErrorType type, SearchSetReferenceExpressionState faultyReference)
        {
            if (faultyReference == null && type!=ResolveReferencesErrorType.SearchSetInvalid)
            {
                throw new ArgumentNullException("faultyReference can be null only if type = SearchSetInvalid");
            }
            Type = type;
            FaultyReference = faultyReference;
        }
    }
}
