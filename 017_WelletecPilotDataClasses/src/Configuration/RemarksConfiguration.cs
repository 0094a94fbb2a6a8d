/*
 * Reads markup kinds from a type's XML configuration. Parse collects every direct child of the
 * root named Remarks or Markups, ignoring case. ProcessElements then walks their Remark or Markup
 * children in document order and turns each one with a non-empty Kind into a RemarkKind, carrying
 * its Color, Fill and Stroke as raw strings. Parse returns null for empty or malformed XML, but
 * returns an instance with an empty Kinds list when the XML has no such sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using log4net;

namespace Welletec.Pilot.DataClasses.Configuration
{
    /// <summary>
    /// Класс, описывающий тип разметки
    /// </summary>
    public class RemarkKind
    {
        public string Color { get; set; }
        public string Kind { get; set; }
        public string Fill { get; set; }
        public string Stroke { get; set; }

        public RemarkKind()
        {
        }
    }

    /// <summary>
    /// Класс, описывающий конфигурацию для разметки
    /// </summary>
    public class RemarksConfiguration
    {
        /// <summary>
        /// Element names are read through properties, and both the Remarks/Remark and the
        /// Markups/Markup spellings are accepted.
        /// </summary>
        private static string Remarks => "Remarks";
        private static string Remark => "Remark";
        private static string Markups => "Markups";
        private static string Markup => "Markup";

        public RemarksConfiguration()
        {
            Kinds = new List<RemarkKind>();
        }

        /// <summary>
        /// The list is filled only during parsing and the property is never reassigned; duplicate
        /// Kind values are kept in their original order.
        /// </summary>
        public IList<RemarkKind> Kinds { get; }

        public static RemarksConfiguration Parse(string configuration, ILog logger)
        {
            if (string.IsNullOrEmpty(configuration))
                return null;

            XElement element;
            // Any error while parsing the XML, not only XmlException, is absorbed and reported as
            // null rather than logged.
            try
            {
                element = XElement.Parse(configuration);
            }
            catch
            {
                return null;
            }

            var remarksElements = element.Elements().Where(e =>
                    e.Name.LocalName.Equals(Remarks, StringComparison.InvariantCultureIgnoreCase) ||
                    e.Name.LocalName.Equals(Markups, StringComparison.InvariantCultureIgnoreCase))
                .ToArray();
            return ProcessElements(remarksElements, logger);
        }

        private static RemarksConfiguration ProcessElements(XElement[] rootElements, ILog logger)
        {
            var remarksConfiguration = new RemarksConfiguration();

            foreach (var root in rootElements)
            {
                if (root == null)
                {
                    continue;
                }

                var remarks = root.Elements().Where(e => e.Name.LocalName.Equals(Remark, StringComparison.InvariantCultureIgnoreCase) || e.Name.LocalName.Equals(Markup, StringComparison.InvariantCultureIgnoreCase));
                foreach (var remarkElement in remarks)
                {
                    try
                    {
                        // A missing Kind attribute and Kind="" are both skipped; Color, Fill and
                        // Stroke may stay null.
                        var kind = GetAttribute(remarkElement, "Kind");
                        if (kind == null)
                        {
                            continue;
                        }

                        if (string.IsNullOrEmpty(kind))
                        {
                            continue;
                        }

                        var color = GetAttribute(remarkElement, "Color");
                        var fill = GetAttribute(remarkElement, "Fill");
                        var stroke = GetAttribute(remarkElement, "Stroke");

                        var remarkKind = new RemarkKind
                        {
                            Kind = kind,
                            Color = color,
                            Fill = fill,
                            Stroke = stroke
                        };
                        remarksConfiguration.Kinds.Add(remarkKind);
                    }
                    catch (Exception ex)
                    {
                        // A failing element is logged with its XML and skipped, so the rest of the
                        // list still loads; this path needs a non-null logger.
                        logger.Error($"Failed to parse {nameof(RemarksConfiguration)} {remarkElement}", ex);
                    }
                }
            }

            return remarksConfiguration;
        }

        /// <summary>
        /// Returns null for a missing attribute and the raw value otherwise, with no trimming.
        /// </summary>
        private static string GetAttribute(XElement element, string name)
        {
            var attribute = element.GetAttributeIgnoreCase(name);
            return attribute?.Value;
        }
    }
}
