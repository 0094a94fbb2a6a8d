/*
 * Holds the stored property values of one object together with a version number for the whole set.
 */
using System;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class SerializableObjectInfo
    {
        public SerializablePropertyInfo[] Properties { get; set; }
        public int Version { get; set; }
    }
}
