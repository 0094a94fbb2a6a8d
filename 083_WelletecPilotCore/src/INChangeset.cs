/*
 * Changeset numbered by a long id, carrying an identity Guid and the changed Guids.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface INChangeset : IProvideDto<DChangeset>
    {
        long Id { get; }
        ICollection<System.Guid> Changed { get; }
        System.Guid Identity { get; }
    }
}
