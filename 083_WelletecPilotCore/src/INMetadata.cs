/*
 * Versioned metadata holding type and user state definitions, available as a DMetadata through
 * either the DTO or Clone.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface INMetadata : IProvideDto<DMetadata>, IClonableTo<DMetadata>
    {
        long Version { get; }
        IReadOnlyList<INType> Types { get; }
        IReadOnlyList<INUserState> UserStates { get; }
    }
}
