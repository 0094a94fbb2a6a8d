/*
 * Holds one annotation as a serializable record: each [XmlAttribute] property is written by
 * XmlSerializer as an XML attribute, with the creation date and markups kept as plain strings
 * rather than parsed values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welletec.Pilot.Common.Annotations
{
    [Serializable]
    public class DAnnotation
    {
        [XmlAttribute]
        public string TypeName { get; set; }

        [XmlAttribute]
        public string MessageText { get; set; }

        [XmlAttribute]
        public string Annotation { get; set; }

        [XmlAttribute]
        public string AnnotationText { get; set; }

        [XmlAttribute]
        public string Author { get; set; }

        [XmlAttribute]
        public string CreationDate { get; set; }

        [XmlAttribute]
        public string Markups { get; set; }

        [XmlAttribute]
        public Guid AnnotationId { get; set; }

        public List<(string name, string declensionName)> States { get; set; }

        public DAnnotation()
        {
            // Starts with an empty list so callers can add states without a null check; the public
            // setter can still replace it with null.
            States = new List<(string name, string declensionName)>();
        }
    }
}
