/*
 * Holds the server's HTTP and HTTPS port numbers as XML attributes, with 5545 and 5548 as
 * defaults.
 */
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Core
{
    public class ServerParamaters
    {
        public ServerParamaters()
        {
            HttPort = 5545;
            HttpsPort = 5548;
        }

        [XmlAttribute]
        public int HttPort { get; set; }

        [XmlAttribute]
        public int HttpsPort { get; set; }
    }
}
