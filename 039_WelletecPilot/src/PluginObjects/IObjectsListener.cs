/*
 * Receives notifications that carry a batch of object ids.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.PluginObjects
{
    public interface IObjectsListener
    {
        void Notify(IEnumerable<Guid> ids);
    }
}
