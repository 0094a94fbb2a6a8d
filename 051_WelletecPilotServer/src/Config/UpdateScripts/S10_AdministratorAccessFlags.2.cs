using System.Xml;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    /// <summary>
    /// Script version 10: gives every administrator without usable rights full access.
    /// </summary>
    internal class S10_AdministratorAccessFlags : ConfigurationUpdateScript
    {
        public override int Version => 10;

        /// <summary>
        /// Without a loaded document there is nothing to migrate.
        /// </summary>
        public override void Update(UpdateParameters updateParams)
        {
            if (updateParams.Configuration == null)
            {
                return;
            }

            // ensure that for all server administrators in the configuration the Access attribute has the correct values
            GrantFullAccess(updateParams.Configuration.SelectNodes(@"//ServerAdministrator"));
        }

        private static void GrantFullAccess(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                if (node.Attributes != null)
                {
                    XmlAttribute accessAttr = node.Attributes["Access"];
                    if (accessAttr == null || IsEmptyAccess(accessAttr.Value))
                    {
                        // if "Access" attribute isn't defined or incorrect, give full admin rights
                        if (accessAttr == null)
                        {
                            accessAttr = node.OwnerDocument.CreateAttribute("Access");
                            node.Attributes.Append(accessAttr);
                        }
                        // Existing values other than empty or "None" are left as they are.
                        accessAttr.Value = "Full";
                    }
                }
            }
        }

        private static bool IsEmptyAccess(string value)
        {
            // access=None is equal to (missing access attribute)
            return string.IsNullOrWhiteSpace(value) || value == "None";
        }
    }
}
