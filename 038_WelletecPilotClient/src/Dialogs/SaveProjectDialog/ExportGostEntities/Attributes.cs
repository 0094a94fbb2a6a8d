/*
 * Wraps a list of Attribute entries, each written as a repeated Attribute XML element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class Attributes
    {
        [XmlElement]
        public List<Attribute> Attribute { get; set; }

        /// <summary>
        /// Leaves the list null, so an instance made this way writes no Attribute elements.
        /// </summary>
        public Attributes() { }

        public Attributes(List<KeyValuePair<string, DValue>> attributes)
        {
            Attribute = new List<Attribute>();
            foreach (var attr in attributes)
            {
                // Each DValue is turned into text through its explicit string conversion.
                Attribute.Add(new Attribute(attr.Key, (string)attr.Value));
            }
        }
    }
}
