/*
 * The two earliest configuration update steps, each editing the XmlDocument in place. Version 1
 * adds a Version element with text 1 under the root, and version 2 adds WarmUp="true" to every
 * child of Databases.
 */
using System;
using System.Xml;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    class AddAttribute_version : ConfigurationUpdateScript
    {
        public override int Version => 1;

        public override void Update(UpdateParameters updateParams)
        {
            XmlElement root = updateParams.Configuration.DocumentElement;
            // //Version searches the whole document, so a Version element at any depth prevents
            // adding a new one.
            if (root.SelectSingleNode(@"//Version") == null)
            {
                XmlElement versionElem = updateParams.Configuration.CreateElement("Version");
                versionElem.InnerText = "1";
                root.AppendChild(versionElem);
            }
        }
    }

    public class AddAttributeToDataBases_WarmUp : ConfigurationUpdateScript
    {
        public override int Version => 2;

        public override void Update(UpdateParameters updateParams)
        {
            XmlNode databases = updateParams.Configuration.SelectSingleNode(@"//Databases");
            if (databases != null)
            {
                foreach (XmlElement element in databases.ChildNodes)
                {
                    XmlAttribute attr = updateParams.Configuration.CreateAttribute("WarmUp");
                    attr.Value = "true";
                    // Append replaces an existing WarmUp attribute, so running this twice still
                    // leaves one attribute set to true.
                    element.Attributes.Append(attr);
                }
            }
        }
    }
}
