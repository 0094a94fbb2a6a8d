/*
 * Builds two lookup tables from an XML mapping text: internal type name to external type name,
 * and, for each internal type, internal attribute name to external attribute name. The text is
 * passed in directly or taken from the export/import setting of the given context. Init treats
 * each child of the document's first node as a type entry and hands it to SetAttributes, which
 * treats that entry's children as attribute entries. Entries missing either name are skipped, and
 * a repeated name overwrites the earlier value, so the last entry wins.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.ProjectImport
{
    public class AttrsAndTypesMap
    {
        /// <summary>
        /// Passed as the source name to XmlAttrReader, which puts it only into the exception it
        /// raises when asked to throw; every call here passes false.
        /// </summary>
        private const string EXPORT_IMPORT_CONFIG = "Types and attributes mapping schema";
        public Dictionary<string, string> Types = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, string>> AttributeTypes = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// A null context, or a setting with no usable text, leaves both tables empty rather than
        /// failing.
        /// </summary>
        public AttrsAndTypesMap(IContextWrapper contextWrapper)
        {
            if (contextWrapper == null)
                return;

            var folderMap = GetMap(contextWrapper);
            if (!string.IsNullOrEmpty(folderMap))
                Init(folderMap);
        }

        public AttrsAndTypesMap(string map)
        {
            Init(map);
        }

        public static string GetMap(IContextWrapper contextWrapper)
        {
            var setting = contextWrapper.GetSettingsProvider().GetSettingValue(SystemSettingsKeys.ExportImportFeatureKey);
            if (setting == null)
                return null;

            // Takes the last non-empty value, so later values in Common take precedence; if every
            // value is null or empty, the result is null.
            return setting.Common.LastOrDefault(v => !string.IsNullOrEmpty(v));
        }

        private void Init(string folderMap)
        {
            var mapFile = new XmlDocument();
            mapFile.LoadXml(folderMap);

            foreach (XmlNode type in mapFile.FirstChild.ChildNodes)
            {
                var nType = XmlAttrReader.TryToGetAttribute(type, AttributeNamesXml.Name, EXPORT_IMPORT_CONFIG, false);
                var eType = XmlAttrReader.TryToGetAttribute(type, AttributeNamesXml.ExternalName, EXPORT_IMPORT_CONFIG, false);
                if (string.IsNullOrEmpty(nType) || string.IsNullOrEmpty(eType))
                    continue;

                // Types never holds an empty value because eType was checked above, so an empty
                // result here means the type is new. For example, two entries both named "Doc"
                // with external names "A" and then "B" leave Types["Doc"] = "B", and their
                // attributes merge into one dictionary.
                Types.TryGetValue(nType, out var existingType);
                if (string.IsNullOrEmpty(existingType))
                {
                    Types.Add(nType, eType);
                    AttributeTypes.Add(nType, new Dictionary<string, string>());
                }
                else
                {
                    Types[nType] = eType;
                }
                SetAttributes(type, nType);
            }
        }

        private void SetAttributes(XmlNode type, string typeName)
        {
            foreach (XmlNode attr in type.ChildNodes)
            {
                var nAttr = XmlAttrReader.TryToGetAttribute(attr, AttributeNamesXml.Name, EXPORT_IMPORT_CONFIG, false);
                var eAttr = XmlAttrReader.TryToGetAttribute(attr, AttributeNamesXml.ExternalName, EXPORT_IMPORT_CONFIG, false);

                if (string.IsNullOrEmpty(nAttr) || string.IsNullOrEmpty(eAttr))
                    continue;

                // The inner dictionary always exists here because Init creates it on the first
                // sighting of typeName, before calling this method.
                AttributeTypes[typeName].TryGetValue(nAttr, out var existingAttr);
                if (string.IsNullOrEmpty(existingAttr))
                {
                    AttributeTypes[typeName].Add(nAttr, eAttr);
                }
                else
                {
                    AttributeTypes[typeName][nAttr] = eAttr;
                }
            }
        }
    }
}
