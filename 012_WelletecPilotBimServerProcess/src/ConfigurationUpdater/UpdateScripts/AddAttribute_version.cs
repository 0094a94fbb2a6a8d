/*
 * First update script: appends a Version element holding 1 to the root when the document has none
 * anywhere, since the XPath searches the whole document; an existing element is left untouched.
 */
using System.Xml;

namespace Welletec.Pilot.BimServer.Process.ConfigurationUpdater.UpdateScripts
{
    class AddAttribute_version : ConfigurationUpdateScript
    {
        public override int Version => 1;

        public override void Update(XmlDocument configurationXmlDocument)
        {
            XmlElement root = configurationXmlDocument.DocumentElement;
            if (root.SelectSingleNode(ConfigurationUpdater.xPathVersion) == null)
            {
                var versionElement = configurationXmlDocument.CreateElement("Version");
                versionElement.InnerText = "1";
                root.AppendChild(versionElement);
            }
        }
    }
}
