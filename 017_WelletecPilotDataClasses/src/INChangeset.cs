/*
 * Changeset header: numeric Id, Identity guid and the guids it changed, backed by DChangeset.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INChangeset : IProvideDto<DChangeset>
    {
        long Id { get; }

        ICollection<Guid> Changed { get; }
    
        Guid Identity { get; }
    }
}
