/*
 * Filter built from a replaceable set of criteria. It tests an object, or an object together with
 * one of its file snapshots; SetCriteria sets the criteria and Criteria reads them back.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters
{
    public interface IObjectFilter
    {
        bool ObjectMatches(IObject @object);
        bool ObjectFileSnapshotMatches(IObject @object, INFilesSnapshot filesSnapshot);
        void SetCriteria(IEnumerable<IObjectFilterCriterion> criteria);
        IEnumerable<IObjectFilterCriterion> Criteria { get; }
    }
}
