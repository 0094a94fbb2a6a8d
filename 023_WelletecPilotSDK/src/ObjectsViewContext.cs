using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Objects selected in an objects list; IsContext is set when the list shows sub-items of the selection.
    /// </summary>
    public class ObjectsViewContext : MarshalByRefObject
    {
        public ObjectsViewContext(IEnumerable<IDataObject> selectedObjects, bool isContext, IEnumerable<IDataObject> shortcuts)
        {
            SelectedObjects = selectedObjects;
            IsContext = isContext;
            Shortcuts = shortcuts;
        }

        public IEnumerable<IDataObject> SelectedObjects { get; }
        public bool IsContext { get; }
        public IEnumerable<IDataObject> Shortcuts { get; }
    }
}
