/*
 * Implements IChangeProcessor without changing anything: ProcessChangesInline reports success and
 * hands back the incoming change list as the processed list, and PostProcessChanges does nothing.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class DummyChangeProcessor : IChangeProcessor
    {
        public bool ProcessChangesInline(IProjectionsRepository repository, IReadOnlyList<INChange> changes, out IReadOnlyList<INChange> processedChanges)
        {
            processedChanges = changes;
            return true;
        }

        public void PostProcessChanges(IProjectionsRepository repository, IReadOnlyList<INChange> changes)
        {
            // Nothing to do here
        }
    }
}
