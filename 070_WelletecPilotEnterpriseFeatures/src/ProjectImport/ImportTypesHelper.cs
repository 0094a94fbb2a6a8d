/*
 * Resolves import XML elements and names to repository types and attributes. The constructor
 * caches non-deleted types by name and, when the context is an IContextWrapper, keeps an
 * AttrsAndTypesMap whose values are external names. Each lookup first reverse-maps an external
 * name through that map, then falls back to using it as a repository name. Type lookups throw
 * ImportException when nothing matches, while the attribute lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Client.XmlParsingTools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using LocalizationResources = Welletec.Pilot.Client.LocalizationResources;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    internal class ImportTypesHelper
    {
        private AttrsAndTypesMap _attrAndTypesMap;
        private Dictionary<string, INType> _types;

        public ImportTypesHelper(IContext ctx, IContextThreadDispatcher dispatcher)
        {
            var context = ctx as IContextWrapper;
            if (context != null)
                _attrAndTypesMap = new AttrsAndTypesMap(context);
            // ToDictionary throws if two non-deleted types share a name, so names must be unique
            // among live types.
            _types = ctx.GetRepository().AsDispatching(dispatcher).GetTypes().Where(x => !x.Value.IsDeleted)
                .ToDictionary(x => x.Value.Name, x => x.Value);
        }

        public INType GetNType(XmlNode node)
        {
            // The name comes from the PilotType attribute, else from ExternalTypeName, else from
            // the element's own name.
            var typeName = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.PilotType, "info.xml");
            if (string.IsNullOrEmpty(typeName))
            {
                typeName = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.ExternalTypeName, "info.xml");
                if(string.IsNullOrEmpty(typeName))
                    typeName = node.Name;
            }
            // This is a reverse lookup: it finds the map key whose value equals the external name.
            // With no match the default pair's Key is null, and with no map name stays null.
            var name = _attrAndTypesMap?.Types.FirstOrDefault(t => t.Value == typeName).Key;
            INType type;
            if (!string.IsNullOrEmpty(name) && _types.TryGetValue(name, out type))
                return type;
            if (_types.TryGetValue(typeName, out type))
                return type;

            throw new ImportException(String.Format(LocalizationResources.NonExistenTypeNameErrorFormat, typeName));
        }

        public INType GetNType(string typeName)
        {
            INType type;
            if (_types.TryGetValue(typeName, out type))
                return type;
            throw new ImportException(String.Format(LocalizationResources.NonExistenTypeNameErrorFormat, typeName));
        }

        public INAttribute GetAttrNType(XmlNode node, INType type)
        {
            var externalName = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.ExternalName, "info.xml");
            var name = string.Empty;
            Dictionary<string, string> attrDict = null;
            // With no map, or no entry for this type, attrDict stays null and only the raw
            // external name is tried.
            _attrAndTypesMap?.AttributeTypes.TryGetValue(type.Name, out attrDict);
            if (attrDict != null)
            {
                var temp = attrDict.FirstOrDefault(t => t.Value == externalName).Key;
                if (temp != null)
                    name = temp;
            }

            if (!string.IsNullOrEmpty(name))
            {
                var attr = type.Attributes.Where(a => a.Name == name).FirstOrDefault();
                if (attr != null)
                    return attr;
            }
            // Returns null when neither the mapped name nor the external name matches an attribute
            // of the type.
            return type.Attributes.Where(x => x.Name == externalName).FirstOrDefault();
        }
    }
}
