/*
 * Person change context: the person id and a read-only list of change records.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IPersonChangedContext : IBaseEventContext
    {
        int PersonId { get; }

        IReadOnlyList<IPersonChangeData> PersonChangeData { get; }
    }
}
