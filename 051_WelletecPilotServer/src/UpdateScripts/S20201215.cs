/*
 * Moves text-label and barcode settings out of separate attributes and into each type's own XML
 * configuration. For every type that has a text_label or barcode attribute, the matching XML is
 * appended to the type configuration and the attribute is removed. The rewritten configuration is
 * stored only for types that actually lost an attribute. The metadata version is bumped and saved
 * only if at least one type changed.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;


namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20201215 : DatabaseUpdateScript
    {
        private const string TEXT_LABEL_ELEMENT_NAME = "TextBlock";
        private const string TEXT_LABEL_ATTRIBUTE_NAME = "text_label";

        private const string BARCODE_ELEMENT_NAME = "Barcode";
        private const string BARCODE_ATTRIBUTE_NAME = "barcode";

        public override int PragmaToVersion => 20201215;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var updater = new MetadataUpdater(connection))
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var metadata = await selector.SelectAsync();

                if (metadata == null)
                    return;

                var counter = 0;

                foreach (var type in metadata.Types)
                {
                    // Attribute names are compared case-sensitively, while the XML element names
                    // below are compared ignoring case.
                    var textAttr = type.Attributes.FirstOrDefault(a => a.Name.Equals(TEXT_LABEL_ATTRIBUTE_NAME));
                    var barcodeAttr = type.Attributes.FirstOrDefault(a => a.Name.Equals(BARCODE_ATTRIBUTE_NAME));

                    // Captured before any removal; comparing it afterwards shows whether this type
                    // was changed.
                    var attributeCountBeforeUpdate = type.Attributes.Count;

                    if (textAttr == null && barcodeAttr == null)
                        continue;

                    // When ParseXml yields null, the type starts from an empty Configuration
                    // element.
                    var typeConfiguration = type.Configuration.ParseXml() ?? new XElement("Configuration");
                    if (textAttr != null)
                    {
                        // TextBlock elements are searched among the children of the attribute's
                        // root element.
                        var xElements =
                            textAttr.Configuration.ParseXml()?.Elements().Where(e =>
                                e.Name.LocalName.Equals(TEXT_LABEL_ELEMENT_NAME,
                                    System.StringComparison.InvariantCultureIgnoreCase))
                                .ToList();

                        // The attribute is kept when its configuration has no TextBlock children,
                        // so its setting is not dropped.
                        if (xElements != null && xElements.Any())
                        {
                            foreach (var xElement in xElements)
                                typeConfiguration.Add(xElement);
                            type.Attributes.Remove(textAttr);
                        }
                    }

                    if (barcodeAttr != null)
                    {
                        var xElement = barcodeAttr.Configuration.ParseXml();
                        // For the barcode, the root element itself must be named Barcode.
                        if (xElement != null && xElement.Name.LocalName.Equals(BARCODE_ELEMENT_NAME,
                                System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            typeConfiguration.Add(xElement);
                            type.Attributes.Remove(barcodeAttr);
                        }
                    }

                    if (attributeCountBeforeUpdate != type.Attributes.Count)
                    {
                        type.Configuration = typeConfiguration.ToString();
                        counter++;
                    }
                }

                if (counter > 0)
                {
                    metadata.Version++;
                    await updater.UpdateAsync(metadata);
                }
            }
        }
    }
}
