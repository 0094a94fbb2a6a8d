/*
 * Validates an IDS file in stages. A load failure or a wrong root element ends the check at once
 * with that single message. The version, specification count and per-specification checks are all
 * collected, so one call reports every problem found. The returned text joins the messages with
 * new lines and is empty when the file passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;

namespace Welletec.Pilot.BimIds
{
    /// <summary>
    /// Checks that a file is an IDS 1.0 document the model checker can import: well-formed XML with
    /// the buildingSMART IDS root, the 1.0 schema location, and specifications that each have a name
    /// and an applicability. The messages found are returned one a line.
    /// </summary>
    public static class IdsSchemaValidator
    {
        private const string IDS_NAMESPACE = "http://standards.buildingsmart.org/IDS";

        public static bool IsValidIDSFile(string fileName, out string errors)
        {
            var messages = new List<string>();
            XDocument document;
            try
            {
                // Only malformed XML is caught; a missing or unreadable file throws out of this
                // method.
                document = XDocument.Load(fileName);
            }
            catch (XmlException exception)
            {
                errors = exception.Message;
                return false;
            }

            var root = document.Root;
            // Both the local name and the namespace are compared, so an <ids> element without the
            // IDS namespace fails here.
            if (root == null || root.Name != XName.Get("ids", IDS_NAMESPACE))
            {
                errors = $"The root element is not <ids> of {IDS_NAMESPACE}.";
                return false;
            }

            // The file is read a second time, by name, for the version check. A wrong version is
            // noted and the remaining checks still run.
            if (!BimIdsParser.IsValidIDSFile(fileName, out var version))
                messages.Add($"IDS version {version} is not supported, only 1.0.");

            // A missing specifications element gives an empty list and is reported the same way as
            // one with no specification children.
            var specifications = root.Element(XName.Get("specifications", IDS_NAMESPACE))?
                .Elements(XName.Get("specification", IDS_NAMESPACE)).ToList() ?? new List<XElement>();
            if (specifications.Count == 0)
                messages.Add("The file holds no specification.");

            for (var i = 0; i < specifications.Count; i++)
            {
                var specification = specifications[i];
                var name = (string)specification.Attribute("name");
                // Unnamed specifications are called by their 1-based position: an unnamed third
                // one gives 'Specification 3 has no name.' An empty name attribute counts as none.
                var title = string.IsNullOrEmpty(name) ? $"Specification {i + 1}" : $"Specification '{name}'";
                if (string.IsNullOrEmpty(name))
                    messages.Add($"{title} has no name.");
                var applicability = specification.Element(XName.Get("applicability", IDS_NAMESPACE));
                // Any child element counts as a facet, whatever its name or namespace. An
                // applicability with no children is reported like a missing one.
                if (applicability == null || !applicability.Elements().Any())
                    messages.Add($"{title} has no applicability facet.");
            }

            errors = string.Join(Environment.NewLine, messages);
            return messages.Count == 0;
        }
    }
}
