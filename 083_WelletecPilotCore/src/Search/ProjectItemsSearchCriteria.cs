/*
 * Selects every id marked true in the project-items index. Only changes with no old state, meaning
 * newly created objects, are reported as affecting that result.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    class ProjectItemsSearchCriteria : ISearchCriteria
    {
        public HashSet<Guid> Run(IIndexStorage indexStorage)
        {
            return new HashSet<Guid>(indexStorage.SelectGuidIndex<bool>(SystemIndex.INDX_PROJECT_ITEMS, true));
        }

        public bool AffectsResult(DChange change)
        {
            return change.Old == null;
        }
    }
}
