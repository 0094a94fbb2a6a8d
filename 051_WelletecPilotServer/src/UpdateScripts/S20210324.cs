/*
 * Carries the AllowSigningAtNoneState setting from an attribute into the type's XML configuration.
 * For each type with an attribute of that name whose configuration parses to a node named True, an
 * AllowSigningAtNoneState element holding True is added to the type configuration, and the
 * attribute itself stays. The metadata version is bumped and saved only if at least one type was
 * changed.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;


namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20210324 : DatabaseUpdateScript
    {
        private const string ALLOW_SIGNING_ELEMENT_NAME = "AllowSigningAtNoneState";

        public override int PragmaToVersion => 20210324;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var metadata = await metadataSelector.SelectAsync();

                if (metadata == null)
                    return;

                var changed = false;

                foreach (var type in metadata.Types)
                {
                    // The element-name constant doubles as the attribute name, compared
                    // case-sensitively.
                    var allowSigningAttr = type.Attributes.FirstOrDefault(a => a.Name.Equals(ALLOW_SIGNING_ELEMENT_NAME));
                    if (allowSigningAttr == null)
                        continue;

                    // When ParseXml yields null, an empty Configuration element is used.
                    var typeConfiguration = type.Configuration.ParseXml() ?? new XElement("Configuration");
                    var node = allowSigningAttr.Configuration.ParseNode();
                    // A missing node or any other node name leaves the type untouched.
                    if (node != null && node.Name == "True")
                    {
                        typeConfiguration.Add(new XElement(ALLOW_SIGNING_ELEMENT_NAME, "True"));
                        type.Configuration = typeConfiguration.ToString();
                        changed = true;
                    }
                }

                if (changed)
                {
                    metadata.Version++;
                    await metadataUpdater.UpdateAsync(metadata);
                }
            }
        }
    }
}
