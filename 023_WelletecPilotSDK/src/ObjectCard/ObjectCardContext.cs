/*
 * Holds, as a read-only snapshot set once in the constructor, what a card handler needs: the
 * object's id, the attributes shown, their values by name, the type, the edited object, its parent
 * and the read-only flag. Deriving from MarshalByRefObject lets it cross application domain
 * boundaries by reference.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.ObjectCard
{
    public class ObjectCardContext : MarshalByRefObject
    {
        public ObjectCardContext(Guid objectId, IEnumerable<IAttribute> displayAttributes, IDictionary<string, object> attributesValues, IType type, IDataObject editedObject, IDataObject parent, bool isReadOnly)
        {
            ObjectId = objectId;
            DisplayAttributes = displayAttributes;
            AttributesValues = attributesValues;
            Type = type;
            EditedObject = editedObject;
            Parent = parent;
            IsReadOnly = isReadOnly;
        }

        public Guid ObjectId { get; }
        public IEnumerable<IAttribute> DisplayAttributes { get; }
        public IDictionary<string, object> AttributesValues { get; }
        public IType Type { get; }
        public IDataObject EditedObject { get; }
        public IDataObject Parent { get; }
        public bool IsReadOnly { get; }
    }
}
