/*
 * Search entry point that takes a built query and returns GUIDs, capped by maxResults, which
 * defaults to Int32.MaxValue.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IAutomationSearchService
    {
        IEnumerable<Guid> Search(IQueryBuilder queryBuilder, int maxResults = Int32.MaxValue);
    }
}
