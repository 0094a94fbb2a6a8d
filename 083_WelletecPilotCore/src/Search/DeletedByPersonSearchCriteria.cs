/*
 * Collects the ids of deleted objects whose deletion was started by a given person. The person can
 * match directly by id or through any position the person holds. The person index result and every
 * position index result are merged into one set.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public class DeletedByPersonSearchCriteria : ISearchCriteria
    {
        private readonly DPerson _person;

        public DeletedByPersonSearchCriteria(DPerson person)
        {
            _person = person;
        }

        public HashSet<Guid> Run(IIndexStorage indexStorage)
        {
            HashSet<Guid> result = new HashSet<Guid>(indexStorage.SelectGuidIndex("indx_objects_deleted_initiator_person", _person.Id));
            foreach (var position in _person.Positions)
            {
                result.UnionWith(indexStorage.SelectGuidIndex("indx_objects_deleted_initiator_position", position.Position));
            }
            return result;
        }

        public bool AffectsResult(DChange change)
        {
            if (change.Old != null && change.New == null)
            {
                return true;
            }
            // New objects (Old null) give false. Otherwise New is set at this point, and the
            // change matters only when the recycle-bin flag or the deleted flag differs.
            return change.Old != null && (change.Old.IsInRecycleBin != change.New.IsInRecycleBin || change.Old.IsDeleted != change.New.IsDeleted);
        }
    }
}
