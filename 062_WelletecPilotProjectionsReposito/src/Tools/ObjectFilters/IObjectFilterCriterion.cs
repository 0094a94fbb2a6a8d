/*
 * A single disposable test on an object or on an object's file snapshot; whoever holds it is
 * responsible for disposing it.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters
{
    public interface IObjectFilterCriterion : IDisposable
    {
        bool ObjectMatches(IObject @object);
        bool ObjectFileSnapshotMatches(IObject @object, INFilesSnapshot filesSnapshot);
    }
}
