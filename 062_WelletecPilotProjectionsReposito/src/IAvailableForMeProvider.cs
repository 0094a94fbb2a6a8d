/*
 * Keeps two separate sets of Guid ids, one for objects and one for project items, each with its
 * own read, add and change event. Only object ids can be removed, and only as a batch.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IAvailableForMeProvider
    {
        IEnumerable<Guid> GetObjectsIds();
        bool AddObjectId(Guid id);
        void RemoveObjectIds(IReadOnlyList<Guid> ids);

        event EventHandler ObjectsIdsChanged;

        IEnumerable<Guid> GetProjectItemsIds();
        bool AddProjectItemId(Guid id);

        event EventHandler ProjectItemsIdsChanged;
    }
}
