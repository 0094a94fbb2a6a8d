/*
 * Receives loaded child objects along with a flag saying whether all are loaded, and separately
 * the ids whose loading was cancelled.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public interface IChildrenLoaderListener
    {
        void ChildrenLoaded(IEnumerable<IObject> childObjects, bool allLoaded);
        void CancelLoadChildren(IEnumerable<Guid> ids);
    }
}
