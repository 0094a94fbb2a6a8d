/*
 * Configuration update step for version 10. Every ServerAdministrator whose Access attribute is
 * missing, blank or "None" ends up with Access="Full". Administrators that already have any other
 * access value keep it. Nothing happens when the configuration is null.
 */
using System;
using System.Xml;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    class S10_AdministratorAccessFlags : ConfigurationUpdateScript
    {
        public override int Version => 10;
        public override void Update(UpdateParameters updateParams)
        {
            if (updateParams.Configuration != null)
            {
                GrantFullAccess(updateParams.Configuration.SelectNodes("//ServerAdministrator"));
            }
        }

        private static void GrantFullAccess(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                if (node.Attributes == null)
                {
                    continue;
                }

                XmlAttribute access = node.Attributes["Access"];
                // An administrator with a real access value, for example "Read", is skipped.
                if (access != null &&
                    !IsEmptyAccess(access.Value))
                {
                    continue;
                }

                if (access == null)
                {
                    access = node.OwnerDocument.CreateAttribute("Access");
                    node.Attributes.Append(access);
                }

                access.Value = "Full";
            }
        }

        private static bool IsEmptyAccess(string value)
        {
            // Whitespace-only values count as empty, just as a missing or "None" value does.
            return ((string.IsNullOrWhiteSpace(value)) || value == "None");
        }
    }
}
