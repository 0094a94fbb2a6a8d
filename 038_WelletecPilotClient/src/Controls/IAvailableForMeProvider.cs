/*
 * Exposes two separate sets of identifiers, one for objects and one for project items, each with a
 * getter, an add method returning a bool, and its own change event.
 */
namespace Welletec.Pilot.Client.Controls
{
    using System;
    using System.Collections.Generic;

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
