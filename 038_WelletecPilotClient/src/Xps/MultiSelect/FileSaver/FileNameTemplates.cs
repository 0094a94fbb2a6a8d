/*
 * Turns a file-name template setting into names for documents. Create reads the last non-empty
 * value of the setting, and Parse maps each type name to a format string from that XML.
 * FormatAsync applies the format for a document's type through an AsyncFormatter backed by the
 * repository. When the setting is missing, fails to parse or yields no entries, the Empty instance
 * is used, and its FormatAsync returns null.
 */
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.Numerators;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using SystemSettingsKeys = Welletec.Pilot.Common.SystemSettingsKeys;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    public class FileNameTemplates : IFileNameTemplates
    {
        /// <summary>
        /// Has no formats and a null formatter, so FormatAsync returns null for every document.
        /// </summary>
        public static readonly IFileNameTemplates Empty = new FileNameTemplates(new Dictionary<string, string>(), null);

        public const string TYPE_ELEMENT = "Type";
        public const string NAME_ATTRIBUTE = "Name";
        public const string FORMAT_ATTRIBUTE = "Format";

        private readonly IReadOnlyDictionary<string, string> _formats;
        private readonly AsyncFormatter<INObject> _formatter;

        public FileNameTemplates(IReadOnlyDictionary<string, string> formats, AsyncFormatter<INObject> formatter)
        {
            _formats = formats;
            _formatter = formatter;
        }

        public static IFileNameTemplates Create(IContextWrapper context)
        {
            var setting = context?.GetSettingsProvider()
                ?.GetSettingValue(SystemSettingsKeys.FileNameTemplatesFeatureKey);
            // Only the last non-empty entry of the Common values is used.
            var xml = setting?.Common?.LastOrDefault(v => !string.IsNullOrEmpty(v));
            if (string.IsNullOrEmpty(xml))
                return Empty;

            IReadOnlyDictionary<string, string> formats;
            try
            {
                formats = Parse(xml);
            }
            catch (XmlParsingException)
            {
                return Empty;
            }

            if (formats.Count == 0)
                return Empty;

            var repository = context.GetRepository();
            var provider = new AsyncAttributeKeywordProvider(repository.AsBackend(), repository.AsSyncObjectLoader());
            return new FileNameTemplates(formats, new AsyncFormatter<INObject>(provider));
        }

        /// <summary>
        /// Collects Type elements from anywhere in the XML and maps the trimmed Name attribute to
        /// the Format attribute as written. Elements missing either attribute are skipped, and a
        /// repeated name keeps the later format. Example: Name=" Plan " followed by Name="Plan"
        /// leaves one key, Plan, with the second format. Malformed XML is rethrown as
        /// XmlParsingException carrying the original message.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Parse(string xml)
        {
            var dict = new Dictionary<string, string>();
            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(xml);
            }
            catch (XmlException e)
            {
                throw new XmlParsingException(e.Message);
            }

            var elements = xmlDoc.GetElementsByTagName(TYPE_ELEMENT);
            foreach (var el in elements)
            {
                var elm = (XmlElement) el;
                var name = elm.GetAttribute(NAME_ATTRIBUTE);
                var format = elm.GetAttribute(FORMAT_ATTRIBUTE);
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(format))
                    continue;

                dict[name.Trim()] = format;
            }

            return dict;
        }

        /// <summary>
        /// The lookup uses the type name exactly as stored. The method returns null when there is
        /// no formatter, object, type or format, when formatting throws FormatException, or when
        /// the result is blank. Otherwise it returns the trimmed result.
        /// </summary>
        public async Task<string> FormatAsync(IDocumentObject document)
        {
            if (_formatter == null || document?.DObject == null || document.Type == null)
                return null;

            if (!_formats.TryGetValue(document.Type.Name, out var format))
                return null;

            string result;
            try
            {
                result = await _formatter.FormatAsync(document.DObject, format);
            }
            catch (FormatException)
            {
                return null;
            }

            return string.IsNullOrWhiteSpace(result) ? null : result.Trim();
        }
    }
}
