/*
 * One settings key and value change scoped by org unit and person ids.
 */
using System;

namespace Welletec.Pilot.DataClasses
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
