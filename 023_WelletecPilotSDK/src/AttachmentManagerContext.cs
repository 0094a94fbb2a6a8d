/*
 * Pairs an attachment container id with the selected objects. The sequence is kept as given, not
 * copied, so a lazy one is evaluated each time it is read.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public class AttachmentManagerContext : MarshalByRefObject
    {
        public AttachmentManagerContext(Guid attachmentContainerId, IEnumerable<IDataObject> selectedObjects)
        {
            AttachmentContainerId = attachmentContainerId;
            SelectedObjects = selectedObjects;
        }

        public Guid AttachmentContainerId { get; }
        public IEnumerable<IDataObject> SelectedObjects { get; }
    }
}
