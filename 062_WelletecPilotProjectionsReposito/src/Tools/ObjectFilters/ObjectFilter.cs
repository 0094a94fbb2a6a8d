/*
 * Combines criteria with logical AND: an object or file snapshot matches only when every criterion
 * accepts it, and an empty set accepts everything. SetCriteria disposes the current set before
 * storing the new one, so the filter releases criteria it was handed when they are replaced.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters
{
    public class ObjectFilter : IObjectFilter
    {
        public ObjectFilter(IEnumerable<IObjectFilterCriterion> criteria)
        {
            Criteria = criteria;
        }
        #region Implementation of IObjectFilter

        public bool ObjectMatches(IObject @object)
        {
            if (!Criteria.Any())
                return true;
            return Criteria.All(criterion => criterion.ObjectMatches(@object));
        }

        public bool ObjectFileSnapshotMatches(IObject @object, INFilesSnapshot filesSnapshot)
        {
            if (!Criteria.Any())
                return true;
            return Criteria.All(criterion => criterion.ObjectFileSnapshotMatches(@object, filesSnapshot));
        }

        #endregion

        public void SetCriteria(IEnumerable<IObjectFilterCriterion> criteria)
        {
            if (Criteria != null)
            {
                foreach (var criterion in Criteria)
                {
                    // Criteria may hold subscriptions, as DocumentFilterCriterion does, so they
                    // are disposed before being dropped.
                    criterion.Dispose();
                }
            }
            Criteria = criteria;
        }

        public IEnumerable<IObjectFilterCriterion> Criteria { get; private set; }
    }
}
