/*
 * Exposes a DChange and the ids of new files that go with it.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;


namespace Welletec.Pilot.Client
{
    public interface IChangeHost
    {
        DChange Change { get; }
        IEnumerable<System.Guid> NewFileIds { get; }
    }
}
