/*
 * Callback for loading children: it receives the loaded child objects with an all-loaded flag, or
 * the ids whose loading is cancelled.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public interface IChildrenLoaderListener
    {
        void ChildrenLoaded(IEnumerable<IObject> childObjects, bool allLoaded);

        void CancelLoadChildren(IEnumerable<Guid> ids);
    }
}
