/*
 * Receives the ids of the subscribed objects it is notified about.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.Process.Data
{
    public interface IObjectChangeListener
    {
        void Notify(IEnumerable<Guid> ids);
    }
}
