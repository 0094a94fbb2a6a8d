/*
 * Reports one search outcome: the found object ids, a long Total kept apart from the id sequence,
 * and the result kind.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.SDK
{
    public interface ISearchResult
    {
        IEnumerable<Guid> Result { get; }
        long Total { get; }
        SearchResultKind Kind { get; }
    }
}
