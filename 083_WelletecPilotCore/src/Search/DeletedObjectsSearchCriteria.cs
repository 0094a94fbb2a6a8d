/*
 * Returns every object id whose entry in the deleted-all index is true. Only removals, or changes
 * to the recycle-bin or deleted flags, are treated as able to alter that set.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public class DeletedObjectsSearchCriteria : ISearchCriteria
    {
        public HashSet<Guid> Run(IIndexStorage indexStorage)
        {
            return new HashSet<Guid>(indexStorage.SelectGuidIndex<bool>("indx_objects_deleted_all", true));
        }

        public bool AffectsResult(DChange change)
        {
            if (change.Old != null && change.New == null)
            {
                return true;
            }
            return change.Old != null && (change.Old.IsInRecycleBin != change.New.IsInRecycleBin || change.Old.IsDeleted != change.New.IsDeleted);
        }
    }
}
