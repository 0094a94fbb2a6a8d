/*
 * For each type that has an attribute named AllowSigningAtNoneState whose parsed configuration
 * node is named "True", appends an AllowSigningAtNoneState element with the value "True" to the
 * type's XML Configuration. It builds a new empty Configuration root when the type has none that
 * can be parsed. The attribute itself stays on the type. The metadata is saved once, with its
 * version raised, only if at least one type was changed; otherwise nothing is written.
 */
using Welletec.Pilot.Core.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20210324 : DatabaseUpdateScript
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

                var isNeedUpdate = false;
                foreach (var mType in metadata.Types)
                {
                    // Exact, case-sensitive name match; a type without this attribute is skipped.
                    var allowSigningAttribute = mType.Attributes.FirstOrDefault(a => a.Name.Equals(ALLOW_SIGNING_ELEMENT_NAME));

                    if (allowSigningAttribute == null)
                        continue;

                    var typeConfig = mType.Configuration.ParseXml() ?? new XElement("Configuration");

                    // A null result, or a node with any other name, leaves the type as it is.
                    var allowSigningConfig = allowSigningAttribute.Configuration.ParseNode();

                    // если в существующем атрибуте была отмечена галочка, то добавляем параметр к настройкам нового атрибута 
                    if (allowSigningConfig != null && allowSigningConfig.Name == "True")
                    {
                        // добавляем элемент в свойства типа
                        typeConfig.Add(new XElement(ALLOW_SIGNING_ELEMENT_NAME, "True"));
                        // сохраняем новую конфигурацию типа
                        mType.Configuration = typeConfig.ToString();
                        // The flag makes the single save below happen if any type in the loop was
                        // changed.
                        isNeedUpdate = true;
                    }
                }

                if (isNeedUpdate)
                {
                    metadata.Version++;
                    await metadataUpdater.UpdateAsync(metadata);
                }
            }
        }
    }
}
