/*
 * Changeset contents keyed by an identity Guid: an indexed list of changes and the Guids of new
 * file bodies.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INChangesetData : IProvideDto<DChangesetData>
    {
        Guid Identity { get; }
        IReadOnlyList<INChange> Changes { get; }
        IEnumerable<Guid> NewFileBodies { get; }
    }
}
