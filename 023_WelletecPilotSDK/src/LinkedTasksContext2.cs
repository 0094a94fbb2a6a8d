/*
 * Has the same shape as LinkedObjectsContext: the selected objects and the IsContext flag are set
 * once in the constructor and are get-only. MarshalByRefObject makes it cross application domains
 * by reference.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public class LinkedTasksContext2 : MarshalByRefObject
    {
        public LinkedTasksContext2(IEnumerable<IDataObject> selectedObjects, bool isContext)
        {
            SelectedObjects = selectedObjects;
            IsContext = isContext;
        }

        public IEnumerable<IDataObject> SelectedObjects { get; }
        public bool IsContext { get; }
    }
}
