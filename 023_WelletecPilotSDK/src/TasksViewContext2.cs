/*
 * Like TasksViewContext, but it holds the selection as data objects rather than task objects; set
 * once, passed by reference.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public class TasksViewContext2 : MarshalByRefObject
    {
        public TasksViewContext2(IEnumerable<IDataObject> selectedObjects)
        {
            SelectedObjects = selectedObjects;
        }

        public IEnumerable<IDataObject> SelectedObjects { get; }
    }
}
