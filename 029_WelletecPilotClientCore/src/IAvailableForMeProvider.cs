/*
 * Exposes two id collections, one for objects and one for project items, each with a getter, a
 * bool-returning add method and its own change event.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public interface IAvailableForMeProvider
    {
        IEnumerable<Guid> GetObjectsIds();
        bool AddObjectId(Guid id);
        event EventHandler ObjectsIdsChanged;
        IEnumerable<Guid> GetProjectItemsIds();
        bool AddProjectItemId(Guid id);
        event EventHandler ProjectItemsIdsChanged;
    }
}
