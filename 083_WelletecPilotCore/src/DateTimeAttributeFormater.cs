/*
 * Applies display formats, stored as a Format attribute on the root element of each attribute's
 * XML configuration, to date values, and extracts the bare date pattern from such a format. Both
 * public methods parse through TryParseXml, which returns null for empty or malformed
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class DateTimeAttributeFormater
    {
        /// <summary>
        /// Writes StrValue into each DValue in place and returns the same dictionary; entries are
        /// skipped without a date, without an attribute matching the key exactly, or without a
        /// Format.
        /// </summary>
        public static Dictionary<string, DValue> FormatDateTimeAttributes(NType objectType, Dictionary<string, DValue> values)
        {
            foreach (var value in values)
            {
                if (!value.Value.DateValue.HasValue)
                    continue;

                var attribute = objectType.Attributes.FirstOrDefault(a => a.Name.Equals(value.Key));

                if (attribute == null)
                    continue;

                var configuration = TryParseXml(attribute.Configuration);

                if (configuration == null)
                    continue;

                var formatAttribute = configuration.Attributes("Format").FirstOrDefault();

                if (formatAttribute == null)
                    continue;

                var format = formatAttribute.Value;

                try
                {
                    value.Value.StrValue = string.Format(format, value.Value.DateValue);
                }
                catch (FormatException)
                {
                }
            }
            return values;
        }

        public static string GetDateFormat(string configuration)
        {
            var config = TryParseXml(configuration);

            // Missing or unparseable configuration falls back to the current culture's short date
            // pattern, but valid XML without Format returns null.
            if (config == null)
            {
                return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            }

            var formatAttribute = config.Attributes("Format").FirstOrDefault();

            if (formatAttribute == null)
            {
                return null;
            }

            // "{0:dd.MM.yyyy}" becomes "dd.MM.yyyy".
            return formatAttribute.Value.Replace("{0:", "").Replace("}", "");
        }

        private static XElement TryParseXml(string xml)
        {
            try
            {
                if (string.IsNullOrEmpty(xml))
                {
                    return null;
                }
                // A DTD in the input raises XmlException, so it also yields null.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(new StringReader(xml), settings))
                {
                    return XElement.Load(reader);
                }
            }
            catch (XmlException)
            {
                return null;
            }
        }        
    }
}
