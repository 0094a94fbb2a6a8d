/*
 * Declares a service that turns changes, seen from a given person, into dependent changes.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IChangesDetector
    {
        IReadOnlyCollection<DChange> GetDependentChanges(IEnumerable<INChange> changes, INPerson currentPerson);
    }
}
