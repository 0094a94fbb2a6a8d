/*
 * A name and value pair that XmlSerializer writes as two XML attributes; the parameterless
 * constructor lets the serializer create instances when reading.
 */
using System;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class Attribute
    {
        public Attribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public Attribute() { }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
