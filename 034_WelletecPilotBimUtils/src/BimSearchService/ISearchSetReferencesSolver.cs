/*
 * Resolves a root search set's references into a caller-supplied execution queue; when it returns
 * false, the out values give the error kind (cyclical reference, search set not found or invalid)
 * and the faulty reference.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public interface ISearchSetReferencesSolver
    {
        bool TryResolveReferences(Guid rootSearchSetId, IReadOnlyList<SearchSetReferenceExpressionState> rootSearchSetReferences, List<SearchSetStateEx> referencesExecutionQueue, out ResolveReferencesErrorType error, out SearchSetReferenceExpressionState faultyReference);
    }

    public enum ResolveReferencesErrorType
    {
        None,
        CyclicalReference,
        SearchSetNotFound,
        SearchSetInvalid
    }
}
