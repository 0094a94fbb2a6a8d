/*
 * Holds one stored property: its name, its value as an object, and the version it was saved with.
 */
using System;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class SerializablePropertyInfo
    {
        public string PropertyName { get; set; }
        public object Value { get; set; }
        public int Version { get; set; }
    }
}
