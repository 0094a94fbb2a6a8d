/*
 * Describes one settings change, a key and value tied to an org unit and a person, and supplies it
 * as a DSettingsChange DTO.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INSettingsChange : IProvideDto<DSettingsChange>
    {
        Guid Identity { get; }
        int OrgUnitId { get; }
        int PersonId { get; }
        string Key { get; }
        string Value { get; }
    }
}
