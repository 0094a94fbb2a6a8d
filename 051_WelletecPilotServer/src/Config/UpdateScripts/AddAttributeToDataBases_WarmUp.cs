/*
 * Configuration update step for version 2. It sets WarmUp to "true" on every child element of the
 * first Databases node it finds, and does nothing when there is no such node.
 */
using System;
using System.Xml;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public class AddAttributeToDataBases_WarmUp : ConfigurationUpdateScript
    {
        public override int Version => 2;

        public override void Update(UpdateParameters updateParams)
        {
            XmlNode nodeList = updateParams.Configuration.SelectSingleNode("//Databases");
            if (nodeList != null)
            {
                // Each child is cast to XmlElement, so a child that is not an element, such as a
                // comment, would throw.
                foreach (XmlElement db in nodeList.ChildNodes)
                {
                    XmlAttribute selFAforNewLinkAllowingAttribute = updateParams.Configuration.CreateAttribute("WarmUp");
                    selFAforNewLinkAllowingAttribute.Value = "true";
                    // Appending an attribute whose name is already present replaces the old one,
                    // so an existing WarmUp value becomes "true".
                    db.Attributes.Append(selFAforNewLinkAllowingAttribute);
                }
            }

        }
    }
}
