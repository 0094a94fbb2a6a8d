/*
 * Second update script: re-protects the text of every SafePassword element, wherever it sits, with
 * ProtectedDataEx.ConvertToNewDataProtector. A null document does nothing.
 */
using Welletec.Pilot.Common.DataProtection;
using log4net;
using System.Xml;

namespace Welletec.Pilot.BimServer.Process.ConfigurationUpdater.UpdateScripts
{
    public class UpdateAdminProxyPasswords : ConfigurationUpdateScript
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConfigurationUpdater));

        public override int Version => 2;

        public override void Update(XmlDocument configurationXmlDocument)
        {
            if (configurationXmlDocument != null)
            {
                var passwordsNodeList = configurationXmlDocument.SelectNodes(ConfigurationUpdater.xPathPassword);

                UpdatePassword(passwordsNodeList);
            }
        }

        public static void UpdatePassword(XmlNodeList nodeList)
        {
            foreach (XmlNode passwordNode in nodeList)
            {
                // Empty or missing text is skipped, so only elements that hold a value are
                // converted; the parent element's name is logged so each converted password can be
                // traced to its section.
                if (!string.IsNullOrEmpty(passwordNode?.InnerText))
                {
                    _logger.Info("passwordNode parent - " + passwordNode.ParentNode?.Name);
                    string newPassword = ProtectedDataEx.ConvertToNewDataProtector(passwordNode.InnerText);
                    passwordNode.InnerText = newPassword;
                }
            }
        }
    }
}
