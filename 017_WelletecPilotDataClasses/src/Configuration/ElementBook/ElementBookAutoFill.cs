/*
 * Reads the auto-fill settings of an element book from an XML string. Parse looks at the direct
 * children of the root and takes the first one named AttachmentToTaskAutoFill or the older
 * AutoFill, ignoring case. ParseConfiguration then turns that child's ValueSource, When and
 * ParentType attributes into an AttachmentToTaskAutoFill. An empty string, or a root with neither
 * child, gives null. Malformed XML and enum values that match no member are not caught here, so
 * those exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.DataClasses.Configuration.ElementBook
{
    public class ElementBookAutoFill
    {
        public const string NODE_NAME = "AttachmentToTaskAutoFill";
        public const string LEGACY_NODE_NAME = "AutoFill";

        public List<string> ParentTypeNames { get; private set; }

        public AutoFillValueSource ValueSource { get; private set; }

        public AutoFillTriggerType TriggerType { get; private set; }

        public static AttachmentToTaskAutoFill Parse(string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
                return null;

            var root = XElement.Parse(configuration);
            var autoFillElements = root.Elements().Where(e =>
                e.Name.LocalName.Equals(NODE_NAME, StringComparison.InvariantCultureIgnoreCase) ||
                e.Name.LocalName.Equals(LEGACY_NODE_NAME, StringComparison.InvariantCultureIgnoreCase));
            // Only the first matching child is read; any later AutoFill or
            // AttachmentToTaskAutoFill siblings are ignored.
            return ParseConfiguration(autoFillElements.FirstOrDefault());
        }

        private static AttachmentToTaskAutoFill ParseConfiguration(XElement element)
        {
            if (element == null)
                return null;
            var autoFillValueSourceAttr = element.GetAttributeIgnoreCase("ValueSource");
            var autoFillTriggerTypeAttr = element.GetAttributeIgnoreCase("When");
            var typeNamesAttr = element.GetAttributeIgnoreCase("ParentType");
            // Missing attributes fall back to Parent and AttachmentChanged; Enum.Parse is called
            // with ignoreCase true, so "parent" is also accepted.
            var config = new AttachmentToTaskAutoFill
            {
                ValueSource = autoFillValueSourceAttr == null 
                    ? AutoFillValueSource.Parent 
                    : (AutoFillValueSource)Enum.Parse(typeof(AutoFillValueSource), autoFillValueSourceAttr.Value, true),
                TriggerType = autoFillTriggerTypeAttr == null
                    ? AutoFillTriggerType.AttachmentChanged
                    : (AutoFillTriggerType)Enum.Parse(typeof(AutoFillTriggerType), autoFillTriggerTypeAttr.Value, true)
            };
            // ParentType "A, B" gives ["A", "B"]; without the attribute, ParentTypeNames stays
            // null rather than becoming an empty list.
            var types = typeNamesAttr?.Value.Split(new[] { ',' });
            if (types != null && types.Any())
            {
                config.ParentTypeNames = new List<string>();
                foreach (var t in types)
                    config.ParentTypeNames.Add(t.Trim());
            }

            return config;

        }
    }
}
