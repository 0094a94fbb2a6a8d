/*
 * Loads objects by id and reports through callbacks: the loaded objects go to one handler, and
 * failure goes to an optional second handler that defaults to null.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    public interface IObjectsLoader
    {
        void Load(IEnumerable<Guid> idsToLoad, 
                        Action<IEnumerable<IObject>> childrenLoadedHandler,
                        Action childrenLoadFailedHandler=null);
    }
}
