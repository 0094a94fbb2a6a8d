/*
 * Configuration update step for version 4. It rewrites the SafePassword attribute in place on
 * every ServerAdministrator and LdapServer node using ProtectedDataEx.ConvertToNewDataProtector.
 * Nodes without that attribute are left alone, and nothing happens when the configuration is null.
 */
using System.Xml;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Server.Core.UpdateScripts.ConfigurationUpdateScripts;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public class UpdateAdminLdapPasswords : ConfigurationUpdateScript
    {
        public override int Version => 4;
        public override void Update(UpdateParameters updateParams)
        {
            if (updateParams.Configuration != null)
            {
                UpdatePassword(updateParams.Configuration.SelectNodes("//ServerAdministrator"));
                UpdatePassword(updateParams.Configuration.SelectNodes("//LdapServer"));
            }
        }

        public static void UpdatePassword(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                XmlNode passwordNode = node.SelectSingleNode("@SafePassword");
                if (passwordNode != null) passwordNode.Value = ProtectedDataEx.ConvertToNewDataProtector(passwordNode.Value);
            }
        }
    }
}
