/*
 * Two-stage hook over a batch of changes. ProcessChangesInline returns a bool and hands back the
 * processed list through its out parameter. PostProcessChanges takes the repository and a change
 * list and returns nothing.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IChangeProcessor
    {
        bool ProcessChangesInline(IProjectionsRepository repository, IReadOnlyList<INChange> changes, out IReadOnlyList<INChange> processedChanges);
        void PostProcessChanges(IProjectionsRepository repository, IReadOnlyList<INChange> changes);
    }
}
