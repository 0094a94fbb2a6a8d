using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Reference book settings of a string attribute, read from the attributes of the root
    /// element, e.g. &lt;Attr Kind="Object" Source="{guid}" StringFormat="{name}"
    /// EditorType="ComboBox" IsEditable="true" /&gt;. An Enum book lists its values as Item
    /// children: &lt;Attr Kind="Enum"&gt;&lt;Item&gt;A&lt;/Item&gt;&lt;/Attr&gt;.
    /// </summary>
    public class ReferenceBookConfiguration : IBookConfiguration
    {
        private const string ITEM_NODE_NAME = "Item";

        /// <summary>
        /// Only Parse creates instances, so the lists are never null.
        /// </summary>
        private ReferenceBookConfiguration()
        {
            ElementsTypes = new List<string>();
            Values = new List<string>();
        }

        public ReferenceBookConfigurationKind Kind { get; private set; }

        /// <summary>
        /// Id of the object whose children make up the book.
        /// </summary>
        public Guid Source { get; private set; }

        public List<string> ElementsTypes { get; private set; }

        public bool OnlySearchElementsTypes { get; private set; }

        public string StringFormat { get; private set; }

        public ReferenceBookAttributeEditorType EditorType { get; private set; }

        public bool IsEditable { get; private set; }

        public bool CreateLink { get; private set; }

        public bool AllowMultiSelect { get; private set; }

        public bool AutoFill { get; private set; }

        /// <summary>
        /// Values of an Enum book, in document order.
        /// </summary>
        public List<string> Values { get; private set; }

        /// <summary>
        /// Index in Values selected for a new object, or null when none is preset.
        /// </summary>
        public int? DefaultValueIndex { get; private set; }

        /// <summary>
        /// Returns null for null or empty text. Malformed XML, Guid, number or boolean text throws.
        /// A missing Kind means Object when a Source is given and Enum otherwise; IsEditable and
        /// AutoFill default to true, the other flags to false.
        /// </summary>
        public static ReferenceBookConfiguration Parse(string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
                return null;

            var root = XElement.Parse(configuration);
            var sourceAttribute = root.GetAttributeIgnoreCase("Source");
            var kindAttribute = root.GetAttributeIgnoreCase("Kind");
            var editorTypeAttribute = root.GetAttributeIgnoreCase("EditorType");
            var elementsTypesAttribute = root.GetAttributeIgnoreCase("ElementsTypes");
            var searchElementsTypesAttribute = root.GetAttributeIgnoreCase("OnlySearchElementsTypes");
            var defaultValueIndexAttribute = root.GetAttributeIgnoreCase("DefaultValueIndex");

            var config = new ReferenceBookConfiguration
            {
                Source = sourceAttribute == null ? Guid.Empty : new Guid(sourceAttribute.Value),
                StringFormat = root.GetAttributeIgnoreCase("StringFormat")?.Value,
                IsEditable = GetBool(root, "IsEditable", true),
                CreateLink = GetBool(root, "CreateLink", false),
                AllowMultiSelect = GetBool(root, "AllowMultiSelect", false),
                AutoFill = GetBool(root, "AutoFill", true),
                EditorType = editorTypeAttribute == null
                    ? ReferenceBookAttributeEditorType.Dialog
                    : (ReferenceBookAttributeEditorType)Enum.Parse(typeof(ReferenceBookAttributeEditorType), editorTypeAttribute.Value, true),
                DefaultValueIndex = defaultValueIndexAttribute == null
                    ? null
                    : int.Parse(defaultValueIndexAttribute.Value, CultureInfo.InvariantCulture)
            };
            config.Kind = kindAttribute != null
                ? (ReferenceBookConfigurationKind)Enum.Parse(typeof(ReferenceBookConfigurationKind), kindAttribute.Value, true)
                : config.Source != Guid.Empty ? ReferenceBookConfigurationKind.Object : ReferenceBookConfigurationKind.Enum;

            config.Values.AddRange(root.Elements()
                .Where(e => e.Name.LocalName.Equals(ITEM_NODE_NAME, StringComparison.InvariantCultureIgnoreCase))
                .Select(e => e.Value.Trim()));

            if (elementsTypesAttribute != null)
            {
                config.ElementsTypes.AddRange(elementsTypesAttribute.Value
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim()));
                config.OnlySearchElementsTypes = searchElementsTypesAttribute != null && bool.Parse(searchElementsTypesAttribute.Value);
            }

            return config;
        }

        private static bool GetBool(XElement root, string name, bool defaultValue)
        {
            var attribute = root.GetAttributeIgnoreCase(name);
            return attribute == null ? defaultValue : bool.Parse(attribute.Value);
        }
    }
}
