/*
 * Full content of a changeset: its list of changes with creation time, creator, reason, whether
 * the data is native or imported, and an optional extension id.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INChangesetData : IProvideDto<DChangesetData>
    {
        Guid Identity { get; }

        IReadOnlyList<INChange> Changes { get; }
    
        DateTime Created { get; }
    
        int CreatorId { get; }

        string Reason { get; }

        ChangesetDataSource Source { get; }

        Guid? ExtensionId { get; }
    }
}
