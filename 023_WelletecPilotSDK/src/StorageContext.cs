/*
 * Holds the storage objects selected when the context was built. The selection is set once in the
 * constructor, and the context is passed by reference across application domains.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public class StorageContext : MarshalByRefObject
    {
        public StorageContext(IEnumerable<IStorageDataObject> selectedObjects)
        {
            SelectedObjects = selectedObjects;
        }

        public IEnumerable<IStorageDataObject> SelectedObjects { get; }
    }
}
