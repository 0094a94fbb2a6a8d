/*
 * Try-pattern lookup of a SearchSetStateEx by its search set Guid.
 */
using System;

namespace Welletec.Pilot.BimUtils.BimSearchService
{
    public interface ISearchSetStateProvider
    {
        bool TryGetSearchSetState(Guid searchSetId, out SearchSetStateEx result);
    }
}
