/*
 * Moves data out of two special attributes into the XML Configuration of their type. A type that
 * has an attribute named "text_label" gets the TextBlock elements from that attribute's
 * configuration. A type that has one named "barcode" gets that attribute's configuration when its
 * root element is Barcode. After a successful move the attribute is removed, the type's
 * Configuration is rewritten, and at the end the metadata is saved once with its version raised,
 * but only if at least one type changed.
 */
using Welletec.Pilot.Core.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20201215 : DatabaseUpdateScript
    {
        private const string TEXT_LABEL_ELEMENT_NAME = "TextBlock";
        private const string TEXT_LABEL_ATTRIBUTE_NAME = "text_label";
        private const string BARCODE_ELEMENT_NAME = "Barcode";
        private const string BARCODE_ATTRIBUTE_NAME = "barcode";

        public override int PragmaToVersion => 20201215;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
            {
                var metadata = await metadataSelector.SelectAsync();

                if (metadata == null)
                    return;

                var updatedCount = 0;
                foreach (var mType in metadata.Types)
                {
                    // The names are matched exactly and case-sensitively; XML element names below
                    // are compared ignoring case.
                    var textLabelAttribute = mType.Attributes.FirstOrDefault(a => a.Name.Equals(TEXT_LABEL_ATTRIBUTE_NAME));
                    var barcodeAttribute = mType.Attributes.FirstOrDefault(a => a.Name.Equals(BARCODE_ATTRIBUTE_NAME));

                    if (textLabelAttribute == null && barcodeAttribute == null)
                        continue;

                    // если есть любой из этих атрибутов, то изменяем конфигурацию типа
                    var mTypeAttributesCount = mType.Attributes.Count;
                    // When the type has no parsable configuration, a new empty Configuration root
                    // is used, so elements can still be added.
                    var typeConfig = mType.Configuration.ParseXml() ?? new XElement("Configuration");

                    if (textLabelAttribute != null)
                    {
                        // в конфигурации атрибута 'text_label' лежат нужные нам элементы 'TextBlock'
                        var config = textLabelAttribute.Configuration.ParseXml();

                        // Only the direct children of the attribute's root element are checked;
                        // TextBlock elements nested deeper are not moved.
                        var textBlockElements = config?.Elements().Where(e => e.Name.LocalName.Equals(TEXT_LABEL_ELEMENT_NAME, StringComparison.InvariantCultureIgnoreCase))
                            .ToList();

                        if (textBlockElements != null && textBlockElements.Any())
                        {
                            // добавляем элементы в свойства типа
                            foreach (var textBlockElement in textBlockElements)
                            {
                                // These elements still belong to the attribute's parsed tree; LINQ
                                // to XML copies an element that already has a parent when it is
                                // added elsewhere.
                                typeConfig.Add(textBlockElement);
                            }

                            // удаляем атрибут
                            mType.Attributes.Remove(textLabelAttribute);
                        }
                    }

                    if (barcodeAttribute != null)
                    {
                        // в конфигурации атрибута 'barcode' лежит корневой элемент 'Barcode' со всеми его данными
                        var config = barcodeAttribute.Configuration.ParseXml();

                        // The parsed root itself must be named Barcode (ignoring case); any other
                        // root leaves the attribute in place.
                        if (config != null && config.Name.LocalName.Equals(BARCODE_ELEMENT_NAME, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // добавляем элемент в свойства типа
                            typeConfig.Add(config);

                            // удаляем атрибут
                            mType.Attributes.Remove(barcodeAttribute);
                        }
                    }

                    // Something is added to typeConfig only together with a removal, so a changed
                    // count means the new configuration has to be written back.
                    if (mTypeAttributesCount != mType.Attributes.Count)
                    {
                        mType.Configuration = typeConfig.ToString();
                        updatedCount++;
                    }
                }

                // The version is raised and the metadata saved once, only if at least one type was
                // rewritten.
                if (updatedCount > 0)
                {
                    metadata.Version++;
                    await metadataUpdater.UpdateAsync(metadata);
                }
            }
        }
    }
}
