/*
 * Holds the text search service address as an XML attribute, defaulting to a local HTTP address.
 */
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Core
{
    public class TextSearchServer
    {
        public TextSearchServer()
        {
            Url = "http://localhost:20007/";
        }

        [XmlAttribute]
        public string Url { get; set; }
    }
}
