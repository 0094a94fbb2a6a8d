/*
 * Configuration update step for version 9. On each ServerAdministrator that has a SafePassword
 * attribute, it decrypts the stored password, hashes it and replaces the attribute with
 * PasswordHash. Administrators without SafePassword are left as they are.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using Welletec.Pilot.Common.DataProtection;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    class S9_EncryptedPasswordToHashConversion : ConfigurationUpdateScript
    {
        public override int Version => 9;

        public override void Update(UpdateParameters updateParams)
        {
            if (updateParams.Configuration != null)
            {
                UpdatePassword(updateParams.Configuration.SelectNodes("//ServerAdministrator"));
            }
        }

        public static void UpdatePassword(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                XmlNode passwordNode = node.SelectSingleNode("@SafePassword");
                if (passwordNode != null)
                {
                    // The removed attribute object still holds its value, and that value is read
                    // two lines below.
                    node.Attributes.Remove(passwordNode as XmlAttribute);

                    var attribute = node.OwnerDocument.CreateAttribute("PasswordHash");
                    attribute.Value = ConvertEncryptedPasswordToHash(passwordNode.Value);

                    node.Attributes.Append(attribute);
                }
            }
        }

        private static string ConvertEncryptedPasswordToHash(string passwordAttributeValue)
        {
            // The attribute is Base64-decoded and then unprotected with LocalMachine scope. Bad
            // Base64 throws FormatException, which stops the update.
            var password = ProtectedDataEx.Unprotect(Convert.FromBase64String(passwordAttributeValue), DataProtectionScope.LocalMachine);
            return PasswordEx.CreateHash(SecureStringEx.ConvertToUnsecureString(password));
        }
    }
}
