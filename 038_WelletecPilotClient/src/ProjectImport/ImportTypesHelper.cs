/*
 * Resolves the type and attribute names found in import XML to the repository's types and their
 * attributes. The constructor caches the non-deleted types by name and, when the context is an
 * IContextWrapper, loads the name mapping from settings. Each lookup first searches the mapping's
 * values for the external name to find an internal name, then falls back to treating the given
 * name as internal. An unknown type name throws ImportException, while an unknown attribute gives
 * null, which callers skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.ProjectImport
{
    public class ImportTypesHelper: IImportTypesHelper
    {
        private AttrsAndTypesMap _attrAndTypesMap;
        private Dictionary<string, INType> _types;
        
        public ImportTypesHelper(IContext ctx, IContextThreadDispatcher dispatcher)
        {
            if (ctx is IContextWrapper ctxWrapper)
            {
                _attrAndTypesMap = new AttrsAndTypesMap(ctxWrapper);
            }
            // Keyed by type name, so two non-deleted types that share a name make ToDictionary
            // throw ArgumentException.
            _types = ctx.GetRepository().GetTypes().Where(x => !x.Value.IsDeleted).ToDictionary(x => x.Value.Name, x => x.Value);
        }

        public INType GetNType(XmlNode node)
        {
            // The type name is looked for in the TypeName attribute first, then in the Type
            // attribute, and finally taken from the element's own name.
            var typeName = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.TypeName, "info.xml", false);
            if (string.IsNullOrEmpty(typeName))
            {
                typeName = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.Type, "info.xml", false);
                if (string.IsNullOrEmpty(typeName))
                {
                    typeName = node.Name;
                }
            }
            return GetNType(typeName);
        }
        
        public INType GetNType(string typeName)
        {
            // This is a reverse lookup by value. If several internal types map to the same
            // external name, the first one in dictionary order wins. Without a map, or with no
            // match, the result is null.
            var nTypeName = _attrAndTypesMap?.Types.FirstOrDefault(t => t.Value == typeName).Key;
            if (!string.IsNullOrEmpty(nTypeName) && _types.TryGetValue(nTypeName, out var type))
            {
                return type;
            }

            // The fallback covers XML that already uses internal names or types absent from the
            // map.
            if (_types.TryGetValue(typeName, out type))
            {
                return type;
            }
            throw new ImportException(string.Format(Resources.NonExistenTypeNameErrorFormat, typeName));
        }

        public INAttribute GetAttrNType(XmlNode node, INType type)
        {
            var externalAttrName = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.Name, "info.xml", false);

            // Legacy system attribute names are translated to the current names before the mapping
            // is consulted.
            if (externalAttrName != null && OldSystemAttributes.OldAttrs.ContainsKey(externalAttrName))
                externalAttrName = OldSystemAttributes.OldAttrs[externalAttrName];

            return GetAttrNType(externalAttrName, type);
        }
        
        public INAttribute GetAttrNType(string externalName, INType type)
        {
            var name = string.Empty;
            if (_attrAndTypesMap != null && _attrAndTypesMap.AttributeTypes.TryGetValue(type.Name, out var attrs))
            {
                // This uses the same reverse lookup as for types, limited to this type's attribute
                // map.
                var n = attrs.FirstOrDefault(t => t.Value == externalName).Key;
                if (n != null)
                    name = n;
            }

            if (!string.IsNullOrEmpty(name))
            {
                var attr = type.Attributes.Where(a => a.Name == name).FirstOrDefault();
                if (attr != null)
                    return attr;
            }

            // Returns null when no attribute has this name.
            return type.Attributes.Where(x => x.Name == externalName).FirstOrDefault();
        }
    }
}
