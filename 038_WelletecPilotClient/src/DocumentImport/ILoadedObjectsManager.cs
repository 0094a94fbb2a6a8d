/*
 * Lookup over loaded objects by Guid: fetch an object, check whether it is deleted or exists, and
 * set the loaded list.
 */
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.DocumentImport
{
    public interface ILoadedObjectsManager
    {
        IObject GetObject(Guid id);
        bool IsObjectDeleted(Guid id);
        bool IsObjectExists(Guid id);
        void SetObjects(IList<IObject> loadedObjects);
    }
}
