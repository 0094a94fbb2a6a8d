/*
 * Parses an XML configuration string into a list of remark kinds, each with a kind name and an
 * optional color. Parse returns null for null, empty or malformed XML. Otherwise it takes the
 * first child of the root named Remarks, matched case-insensitively, and ProcessElements returns
 * an empty configuration when that element is absent. Remark elements without a non-empty Kind
 * attribute are skipped, and attribute names are matched case-insensitively.
 */
using Welletec.Pilot.BimUtils.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    public class RemarkKind
    {
        public string Color { get; set; }
        public string Kind { get; set; }
    }

    public class RemarksConfiguration
    {
        /// <summary>
        /// The getter exposes the mutable list that parsing fills.
        /// </summary>
        public IList<RemarkKind> Kinds { get; }

        public RemarksConfiguration()
        {
            Kinds = new List<RemarkKind>();
        }

        public static RemarksConfiguration Parse(string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
                return null;

            XElement rootElement;
            try
            {
                rootElement = XElement.Parse(configuration);
            }
            catch
            {
                // Any parse failure gives null, the same result as empty input, so callers cannot
                // tell the two apart.
                return null;
            }

            // Only direct children of the root are searched: for <Config><Remarks/></Config> the
            // Remarks element is found, but a root that is itself named Remarks is not matched.
            var rootRemarksElement = rootElement.Elements().FirstOrDefault(e =>
                            e.Name.LocalName.Equals("Remarks", StringComparison.InvariantCultureIgnoreCase));
            return ProcessElements(rootRemarksElement);
        }

        private static RemarksConfiguration ProcessElements(XElement rootRemarksElement)
        {
            RemarksConfiguration configuration = new RemarksConfiguration();
            if (rootRemarksElement == null)
            {
                return configuration;
            }
            var remarkElements = rootRemarksElement.Elements()
                .Where(e => e.Name.LocalName.Equals("Remark", StringComparison.InvariantCultureIgnoreCase));
            foreach (var remark in remarkElements)
            {
                // An exception while reading one element drops only that element; the loop goes on
                // with the next one.
                try
                {
                    // A missing attribute gives null and an empty value gives an empty string, and
                    // the two checks below skip both cases.
                    var kind = GetAttribute(remark, "Kind");
                    if (kind == null)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(kind))
                    {
                        continue;
                    }
                    // Color is null when the attribute is absent; the kind is still added.
                    string color = GetAttribute(remark, "Color");
                    var configElement = new RemarkKind
                    {
                        Color = color,
                        Kind = kind
                    };
                    configuration.Kinds.Add(configElement);
                }
                catch (Exception)
                {
                }
            }
            return configuration;
        }

        private static string GetAttribute(XElement element, string name)
        {
            return element.GetAttributeIgnoreCase(name)?.Value;
        }
    }
}
