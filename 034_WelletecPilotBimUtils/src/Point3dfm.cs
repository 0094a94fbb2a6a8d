using System;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A point or direction of the scene in floats; a remark's placement is kept as its XML.
    /// </summary>
    [Serializable]
    public class Point3dfm
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Point3dfm));

        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
