/*
 * Builds lookup tables from an XML mapping. Types maps an internal type name to its external name,
 * and AttributeTypes maps each type name to its own table of attribute names and external names.
 * The XML comes either as a string or from the export/import system setting. Init reads types and
 * SetAttributes reads their attributes. Entries lacking either name are skipped.
 */
using System.Collections.Generic;

#region Pilot usings
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.XmlParsingTools;
using System.Xml;
using System;
using Welletec.Pilot.SDK;
using System.Linq;
using Welletec.Pilot.Client.ProjectImport;
#endregion

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class AttrsAndTypesMap
    {
        private const string EXPOR_IPORT_CONFIG = "Types and attributes mapping schema";
        public Dictionary<string, string> Types = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, string>> AttributeTypes =
            new Dictionary<string, Dictionary<string, string>>();
        
        /// <summary>
        /// A null context, or a missing or empty setting, leaves both tables empty instead of
        /// failing.
        /// </summary>
        public AttrsAndTypesMap(IContextWrapper contexWrapper)
        {
            if (contexWrapper == null)
                return;
            var map = GetMap(contexWrapper);
            if (!String.IsNullOrEmpty(map))
                Init(map);
        }
        
        /// <summary>
        /// Parses the given XML directly; malformed text makes LoadXml throw an XmlException.
        /// </summary>
        public AttrsAndTypesMap(string map)
        {
            Init(map);
        }

        public static string GetMap(IContextWrapper contexWrapper)
        {
            var settingValue = contexWrapper.GetSettingsProvider()
                    .GetSettingValue(SystemSettingsKeys.ExportImportFeatureKey);
            if (settingValue == null)
                return null;
            // The last non-empty common value wins: for the values "", A, B the map is B. When
            // there is no such value, the result is null.
            var map = settingValue.Common
                        .Where(v => !String.IsNullOrEmpty(v)).LastOrDefault();
            return map;
        }

        private void Init(string folderMap)
        {
            var doc = new XmlDocument();
            doc.LoadXml(folderMap);

            // The document's first node must be the mapping root; each of its child nodes is read
            // as one type.
            foreach (XmlNode type in doc.FirstChild.ChildNodes)
            {
                var name = XmlAttrReader.TryToGetAttribute(type, AttributeNamesXml.Name, EXPOR_IPORT_CONFIG, false);
                var externalName = XmlAttrReader.TryToGetAttribute(type, AttributeNamesXml.ExternalName, EXPOR_IPORT_CONFIG, false);
                if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(externalName))
                    continue;

                string val;
                Types.TryGetValue(name, out val);
                // Once stored, an external name is never empty. This branch therefore adds only
                // new types, each with an empty attribute table. A repeated type name just
                // replaces its external name, keeping its attribute table, so later attributes
                // merge into it.
                if (String.IsNullOrEmpty(val))
                {
                    Types.Add(name, externalName);
                    AttributeTypes.Add(name, new Dictionary<string, string>());
                }
                else
                    Types[name] = externalName;
                SetAttributes(type, name);
            }
        }

        private void SetAttributes(XmlNode type, string typeName)
        {
            foreach (XmlNode attr in type.ChildNodes)
            {

                var name = XmlAttrReader.TryToGetAttribute(attr, AttributeNamesXml.Name, EXPOR_IPORT_CONFIG, false);
                var externalName = XmlAttrReader.TryToGetAttribute(attr, AttributeNamesXml.ExternalName, EXPOR_IPORT_CONFIG, false);
                if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(externalName))
                    continue;

                string val;
                AttributeTypes[typeName].TryGetValue(name, out val);
                // The same rule applies per attribute: a repeated attribute name within one type
                // keeps the last external name read.
                if (String.IsNullOrEmpty(val))
                    AttributeTypes[typeName].Add(name, externalName);
                else
                    AttributeTypes[typeName][name] = externalName;
            }
        }
    }
}
