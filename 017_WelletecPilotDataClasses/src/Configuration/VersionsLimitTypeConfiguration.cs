/*
 * Reads per-file-extension version limits from the VersionsLimit children of a type's XML
 * configuration root, matched ignoring case. Parse returns an empty sequence for null or malformed
 * XML. ProcessElements keeps only entries with a non-empty FileExtension and a positive integer
 * Limit, and logs and skips any entry whose Limit fails to parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using log4net;

namespace Welletec.Pilot.DataClasses.Configuration
{
    public class VersionsLimitTypeConfiguration
    {
        public string FileExtension { get; private set; }
        public int Limit { get; private set; }

        public static IEnumerable<VersionsLimitTypeConfiguration> Parse(string configuration, ILog logger)
        {
            XElement element;
            try
            {
                element = XElement.Parse(configuration);
            }
            catch
            {
                // A null configuration also lands here, because XElement.Parse throws on it, so
                // callers get an empty sequence rather than null.
                return Enumerable.Empty<VersionsLimitTypeConfiguration>();
            }

            var versionElements = element.Elements().Where(e =>
                e.Name.LocalName.Equals("VersionsLimit", StringComparison.InvariantCultureIgnoreCase));
            return ProcessElements(versionElements, logger);
        }

        private static IEnumerable<VersionsLimitTypeConfiguration> ProcessElements(
            IEnumerable<XElement> elements, ILog logger)
        {
            var config = new List<VersionsLimitTypeConfiguration>();
            foreach (var element in elements)
            {
                try
                {
                    var fileExtensionAttr = element.GetAttributeIgnoreCase("FileExtension");
                    var limitAttr = element.GetAttributeIgnoreCase("Limit");

                    if (fileExtensionAttr == null || limitAttr == null)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(fileExtensionAttr.Value) || string.IsNullOrEmpty(limitAttr.Value))
                    {
                        continue;
                    }

                    // Uses the invariant culture with the default integer style: " 5 " and "+5"
                    // parse, while "5.0" or "five" throw and are logged by the catch.
                    var limit = int.Parse(limitAttr.Value, CultureInfo.InvariantCulture);

                    // Zero and negative limits are dropped silently, without a log entry.
                    if (limit <= 0)
                    {
                        continue;
                    }

                    // The extension is stored as written, with no trimming or case change, and
                    // duplicate extensions each produce their own entry.
                    var versionsLimitTypeConfiguration = new VersionsLimitTypeConfiguration
                    {
                        FileExtension = fileExtensionAttr.Value,
                        Limit = limit
                    };
                    config.Add(versionsLimitTypeConfiguration);
                }
                catch (Exception ex)
                {
                    logger.Error($"Failed to parse {nameof(VersionsLimitTypeConfiguration)} {element}", ex);
                }
            }
            return config;
        }
    }
}
