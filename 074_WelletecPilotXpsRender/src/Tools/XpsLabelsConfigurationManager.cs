/*
 * Caches one parsed label configuration per INType instance as an extension method, parsing the
 * type's Configuration string only on the first request. ConditionalWeakTable ties each entry's
 * lifetime to its key object, so cached entries do not keep type objects alive. Later changes to a
 * type's Configuration are not seen once an entry exists for that instance.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.BarcodeLabels;

namespace Welletec.Pilot.XpsRender.Tools
{
    public static class XpsLabelsConfigurationManager
    {
        private static readonly ConditionalWeakTable<INType, XpsLabelsConfiguration> Configurations =
            new ConditionalWeakTable<INType, XpsLabelsConfiguration>();

        public static XpsLabelsConfiguration GetXpsLabelsConfiguration(this INType type)
        {
            // The lock makes the lookup and the Add one step; ConditionalWeakTable.Add throws on a
            // duplicate key, which two threads parsing the same type at once could otherwise
            // cause.
            lock (Configurations)
            {
                XpsLabelsConfiguration configuration;
                if (Configurations.TryGetValue(type, out configuration))
                    return configuration;

                configuration = ParseConfiguration(type);
                Configurations.Add(type, configuration);
                return configuration;
            }
        }

        private static XpsLabelsConfiguration ParseConfiguration(INType type)
        {
            var typeXml = XpsTools.TryParseXml(type.Configuration);
            // Only direct children of the root are searched, matching "barcode" by local name in
            // any case and any namespace; if several match the last one wins, and unparseable XML
            // yields null.
            var barcode = typeXml?.Elements().LastOrDefault(e => e.Name.LocalName.Equals("barcode", System.StringComparison.InvariantCultureIgnoreCase));
            // The text labels are built from the same raw Configuration string, whether or not the
            // XML parse above succeeded.
            var textLabels = new TextLabelList(type.Configuration);
            
            return new XpsLabelsConfiguration(barcode, textLabels);
        }
    }
}
