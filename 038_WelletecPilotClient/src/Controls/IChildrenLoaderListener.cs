/*
 * Callback contract for a children loader: it receives child objects once their data are usable,
 * or the ids whose loading is cancelled.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls
{
    public interface IChildrenLoaderListener
    {
        void ChildrenLoaded(IEnumerable<IObject> childObjects);
        void CancelLoadChildren(IEnumerable<Guid> ids);
    }
}
