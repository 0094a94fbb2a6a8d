/*
 * Configuration update step for version 1. It adds a Version element containing "1" under the
 * root, but only when the document has no Version element at all.
 */
using System.Xml;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    class AddAttribute_version : ConfigurationUpdateScript
    {
        public override int Version => 1;

        public override void Update(UpdateParameters updateParams)
        {
             // check existence of version element
             XmlElement rootNode = updateParams.Configuration.DocumentElement;
             // "//Version" searches the whole document and not only the root's children, so a
             // Version element anywhere blocks the insert.
             XmlNode versionNode = rootNode.SelectSingleNode("//Version");
             if (versionNode == null)
             {
                 XmlElement version = updateParams.Configuration.CreateElement("Version");
                 version.InnerText = "1";
                 rootNode.AppendChild(version);
             }
        }
    }
}
