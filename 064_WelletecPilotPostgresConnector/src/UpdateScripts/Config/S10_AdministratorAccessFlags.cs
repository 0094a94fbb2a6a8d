/*
 * Schema version 10 step that gives full access to server administrators whose access is unset.
 * UpdateAsync loads the Config-kind settings XML and passes every ServerAdministratorPg element
 * found at any depth to GrantFullAccess. It then saves the whole document back. The Config
 * settings must already be stored as XML for LoadXml to succeed.
 */
using Npgsql;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
    class S10_AdministratorAccessFlags : IConfigUpdate
    {
        public int Version => 10;

        public async Task UpdateAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            var ctx = new XmlDocument();

            var config = await ReadConfigurationAsync(connection);
            ctx.LoadXml(config);

            GrantFullAccess(ctx.SelectNodes("//ServerAdministratorPg"));

            await WriteConfigAsync(connection, ctx);
        }

        public static void GrantFullAccess(XmlNodeList nodeList)
        {
            foreach (XmlNode k in nodeList)
            {
                if (k.Attributes == null)
                    continue;

                // Only a missing, blank or "None" Access is replaced. For example, Access="None"
                // becomes "Full", an element without the attribute gains Access="Full", and any
                // other non-blank value is kept.
                var accessAttr = k.Attributes["Access"];
                if (accessAttr != null && !IsEmptyAccess(accessAttr.Value))
                    continue;

                if (accessAttr == null)
                {
                    accessAttr = k.OwnerDocument.CreateAttribute("Access");
                    k.Attributes.Append(accessAttr);
                }

                accessAttr.Value = "Full";
            }
        }

        private static bool IsEmptyAccess(string value)
        {
            return string.IsNullOrWhiteSpace(value) || value == "None";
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

        private static async Task WriteConfigAsync(NpgsqlConnection connection, XmlDocument document)
        {
            using (var configUpdaterCommand = new ConfigurationUpdater(connection))
            using (var stream = new MemoryStream())
            {
                // Writes UTF-8 without a byte-order mark. The writer is disposed before ToArray so
                // that all of its buffered output is already in the stream.
                using (var xml = new XmlTextWriter(stream, new UTF8Encoding(false)))
                {
                    document.Save(xml);
                }

                await configUpdaterCommand.UpdateAsync(stream.ToArray(), SettingsKind.Config);
            }
        }
    }
}
