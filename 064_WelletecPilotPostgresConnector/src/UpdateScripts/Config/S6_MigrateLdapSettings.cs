/*
 * Schema version 6 step that migrates LDAP server settings inside the Config-kind XML. UpdateAsync
 * loads the stored document and hands it to the shared MigrateLdapSetting helper. With it go the
 * directory from the update parameters, the XPath and the element name. The document is then saved
 * back whether or not the helper changed it.
 */
using System.Threading.Tasks;
using System.Xml;
using Npgsql;
using Welletec.Pilot.Server.Core.UpdateScripts.ConfigurationUpdateScripts;
using System.IO;
using System.Text;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
    class S6_MigrateLdapSettings : IConfigUpdate
    {
        /// <summary>
        /// XPath that matches LdapServerPg elements at any depth of the configuration document.
        /// </summary>
        internal const string xPathLdapServer = "//LdapServerPg";

        public int Version => 6;

        public async Task UpdateAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            var doc = new XmlDocument();
            var configuration = await ReadConfigurationAsync(connection);
            doc.LoadXml(configuration);

            var ldapSettingUpdater = new MigrateLdapSetting();
            ldapSettingUpdater.Update(doc, updateParams.Directory, xPathLdapServer, "LdapServerPg");

            await WriteConfigAsync(connection, doc);
        }

        private static async Task<string> ReadConfigurationAsync(NpgsqlConnection connection)
        {
            using (var selectConfigCommand = new ConfigurationSelector(connection))
            {
                string xml = await selectConfigCommand.SelectAsync(SettingsKind.Config);
                using (var reader = new StringReader(xml))
                {
                    return await reader.ReadToEndAsync();
                }
            }
        }

        public async Task WriteConfigAsync(NpgsqlConnection connection, XmlDocument document)
        {
            using (var configUpdaterCommand = new ConfigurationUpdater(connection))
            using (var stream = new MemoryStream())
            {
                // Writes UTF-8 without a byte-order mark. Disposing the writer first flushes the
                // document into the stream before ToArray copies it.
                using (var xml = new XmlTextWriter(stream, new UTF8Encoding(false)))
                {
                    document.Save(xml);
                }

                await configUpdaterCommand.UpdateAsync(stream.ToArray(), SettingsKind.Config);
            }
        }
    }
}
