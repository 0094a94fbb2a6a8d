/*
 * Generic key and value pair with a parameterless constructor and settable properties, so
 * serializers that create an object and then set its members can handle it.
 */
using System;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }
}
