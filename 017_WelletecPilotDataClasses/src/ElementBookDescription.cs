/*
 * Parses an XML configuration string into an immutable element-book description. Parse reads the
 * text as XML, selects the first direct child of the root named ElementBook ignoring case, and
 * passes it to ParseConfiguration, which demands a Source attribute and fills the remaining
 * settings from optional attributes with per-setting defaults. Construction stays inside these two
 * methods because the constructor and every setter are private, and IBookConfiguration exposes a
 * subset of the settings through an interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.DataClasses
{
    public interface IBookConfiguration
    {
        Guid Source { get; }

        bool AllowMultiSelect { get; }

        bool OnlySearchElementsTypes { get; }

        List<string> ElementsTypes { get; }

        bool AutoFill { get; }
    }
}

namespace Welletec.Pilot.DataClasses.Configuration.ElementBook
{
    public class ElementBookDescription : IBookConfiguration
    {
        public const string NODE_NAME = "ElementBook";

        private ElementBookDescription()
        {
            ElementsTypes = new List<string>();
        }

        public Guid Source { get; private set; }

        public List<string> ElementsTypes { get; private set; }

        public bool AllowMultiSelect { get; private set; }

        public bool OnlySearchElementsTypes { get; private set; }

        public string StringFormat { get; private set; }

        public bool ShowInListView { get; private set; }

        public bool EnablePopupCommands { get; private set; }

        public bool CreateLink { get; private set; }

        public bool AutoFill { get; private set; }

        public static ElementBookDescription Parse(string configuration)
        {
            // Null or empty text gives null; any other text must be well-formed XML or
            // XElement.Parse throws.
            if (string.IsNullOrEmpty(configuration))
                return null;

            var element = XElement.Parse(configuration);
            // Only direct children of the root are searched, so the root itself and deeper
            // ElementBook nodes never match.
            var el = element.Elements().Where(e => e.Name.LocalName.Equals(NODE_NAME, StringComparison.InvariantCultureIgnoreCase));
            return ParseConfiguration(el.FirstOrDefault());
        }

        private static ElementBookDescription ParseConfiguration(XElement element)
        {
            // Covers a null element when no child matched; without a Source attribute the result
            // is null.
            var sourceAttribute = element?.GetAttributeIgnoreCase("Source");
            if (sourceAttribute == null)
                return null;
            // Throws FormatException when Source is not GUID text, rather than returning null.
            var sourceId = new Guid(sourceAttribute.Value);
            var elementTypesAttribute = element.GetAttributeIgnoreCase("ElementsTypes");
            var searchElemTypesAttribute = element.GetAttributeIgnoreCase("OnlySearchElementsTypes");
            var strFormatAttribute = element.GetAttributeIgnoreCase("StringFormat");
            var showInListViewAttribute = element.GetAttributeIgnoreCase("ShowInListView");
            var allowMultiSelectAttribute = element.GetAttributeIgnoreCase("AllowMultiSelect");
            var enablePopupCommandsAttribute = element.GetAttributeIgnoreCase("EnablePopupCommands");
            var createLinkAttribute = element.GetAttributeIgnoreCase("CreateLink");
            var autoFillAttribute = element.GetAttributeIgnoreCase("AutoFill");

            // ShowInListView, EnablePopupCommands and AllowMultiSelect default to true when
            // absent, CreateLink and AutoFill to false; bool.Parse accepts "true" or "False" but
            // throws on "1".
            var conf = new ElementBookDescription
            {
                Source = sourceId,
                ShowInListView = showInListViewAttribute == null || bool.Parse(showInListViewAttribute.Value),
                EnablePopupCommands = enablePopupCommandsAttribute == null || bool.Parse(enablePopupCommandsAttribute.Value),
                CreateLink = createLinkAttribute != null && bool.Parse(createLinkAttribute.Value),
                AllowMultiSelect = allowMultiSelectAttribute == null || bool.Parse(allowMultiSelectAttribute.Value),
                StringFormat = strFormatAttribute?.Value,
                AutoFill = autoFillAttribute != null && bool.Parse(autoFillAttribute.Value)
            };

            // "A, B" yields "A" and "B"; a trailing comma adds an empty entry.
            var elementsTypes = elementTypesAttribute?.Value.Split(',');
            // Without ElementsTypes the method returns here, so OnlySearchElementsTypes stays
            // false.
            if (elementsTypes == null || !elementsTypes.Any()) return conf;
            foreach (var strType in elementsTypes)
                conf.ElementsTypes.Add(strType.Trim());

            conf.OnlySearchElementsTypes = searchElemTypesAttribute != null && bool.Parse(searchElemTypesAttribute.Value);
            return conf;
        }
    }
}
