/*
 * Carries the selected data objects. The sequence is stored by reference and not copied, so a
 * deferred enumerable only runs when a reader enumerates it.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public class DocumentAnnotationsListContext : MarshalByRefObject
    {
        public DocumentAnnotationsListContext(IEnumerable<IDataObject> selectedObjects)
        {
            SelectedObjects = selectedObjects;
        }

        public IEnumerable<IDataObject> SelectedObjects { get; }
    }
}
