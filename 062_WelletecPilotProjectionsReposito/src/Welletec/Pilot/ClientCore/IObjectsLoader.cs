/*
 * Loads objects by id and reports through callbacks. The failure handler is optional and defaults
 * to null.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public interface IObjectsLoader
    {
        void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null);
    }
}
