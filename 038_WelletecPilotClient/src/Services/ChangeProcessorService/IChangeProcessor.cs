/*
 * Contract that takes a list of changes and a list of new file body Guids. It returns processed
 * versions of both through out parameters, together with a bool result.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Services.ChangeProcessorService
{
    public interface IChangeProcessor
    {
        bool ProcessChanges(IReadOnlyList<INChange> changes, IReadOnlyList<Guid> newFileBodies,
            out IReadOnlyList<INChange> processedChanges, out IReadOnlyList<Guid> processedNewFileBodies);
    }
}
