/*
 * Version 9 configuration update. It reads the stored configuration XML and replaces each
 * ServerAdministratorPg element's EncryptedPassword attribute with a PasswordHash attribute. It
 * then writes the whole document back. The encrypted value is decrypted and then hashed, so the
 * stored attribute no longer holds a reversible value.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Npgsql;
using Welletec.Pilot.Common.DataProtection;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
    internal class S9_EncryptedPasswordToHashConversion : IConfigUpdate
    {
        public int Version => 9;

        public async Task UpdateAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            var doc = new XmlDocument();
            var configuration = await ReadConfigurationAsync(connection);
            doc.LoadXml(configuration);

            // The XPath prefix // matches ServerAdministratorPg elements at any depth in the
            // document.
            UpdatePassword(doc.SelectNodes("//ServerAdministratorPg"));

            await WriteConfigAsync(connection, doc);
        }

        public static void UpdatePassword(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                var encryptedPasswordAttr = node.SelectSingleNode("@EncryptedPassword");
                if (encryptedPasswordAttr != null)
                {
                    // Remove redundant attribute
                    node.Attributes.Remove(encryptedPasswordAttr as XmlAttribute);

                    // Add new attribute
                    var hash = node.OwnerDocument.CreateAttribute("PasswordHash");
                    // The removed attribute object still holds its value, so it can be converted
                    // after removal.
                    hash.Value = ConvertEncryptedPasswordToHash(encryptedPasswordAttr.Value);
                    node.Attributes.Append(hash);
                }
            }
        }

        static string ConvertEncryptedPasswordToHash(string passwordAttributeValue)
        {
            // Decrypts the stored AES string, then hashes the recovered password.
            return PasswordEx.CreateHash(
                Welletec.Pilot.Common.AesEx.DecryptAes(passwordAttributeValue));
        }
        static async Task<string> ReadConfigurationAsync(NpgsqlConnection connection)
        {
            using var selectConfigCommand = new ConfigurationSelector(connection);
            var cfgString = await selectConfigCommand.SelectAsync(SettingsKind.Config);

            // Reading the StringReader to its end yields the same text as cfgString.
            using var reader = new StringReader(cfgString);
            return await reader.ReadToEndAsync();
        }

        public async Task WriteConfigAsync(NpgsqlConnection connection, XmlDocument document)
        {
            using var configUpdaterCommand = new ConfigurationUpdater(connection);
            using var memoryStream = new MemoryStream();
            // The writer is disposed before ToArray so all buffered XML reaches the stream.
            // UTF8Encoding(false) writes no byte-order mark.
            using (var xw = new XmlTextWriter(memoryStream, new UTF8Encoding(false)))
            {
                document.Save(xw);
            }
            await configUpdaterCommand.UpdateAsync(memoryStream.ToArray(), SettingsKind.Config);
        }
    }
}
