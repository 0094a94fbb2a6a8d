/*
 * Writes caller-supplied custom properties into a Word package and refreshes the DOCPROPERTY
 * fields that reference them. The properties are merged into the custom properties part first.
 * That merged set then drives field updates in the main body, headers, footers, footnotes,
 * endnotes and comments. Each part is parsed with LINQ to XML and gets three passes: complex
 * begin/separate/end fields paragraph by paragraph, whole-element {name} or ${name} tokens in
 * DrawingML text, and w:fldSimple fields. A part is written back only when a pass changed it, and
 * every replaced result becomes one run with copied formatting and w:br line breaks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.VariantTypes;
using DocumentFormat.OpenXml.CustomProperties;

namespace Welletec.Pilot.Client.Common.DocumentFormatProcessors
{
    using Properties = DocumentFormat.OpenXml.CustomProperties.Properties;

    public class DocxFormatProcessor : IDocumentFormatProcessor
    {
        public void UpdateDocumentProperties(Stream stream, Dictionary<string, string> properties)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            if (properties == null)
                throw new ArgumentNullException(nameof(properties));

            // The merged dictionary from the first step, not the caller's, drives field updates,
            // so field names match properties regardless of case. Save commits everything before
            // the package is disposed.
            using (var document = WordprocessingDocument.Open(stream, isEditable: true))
            {
                var mergedProperties = UpdateCustomProperties(document, properties);
                UpdateAllFields(document, mergedProperties);
                document.Save();
            }
        }

        private Dictionary<string, string> UpdateCustomProperties(
            WordprocessingDocument doc,
            Dictionary<string, string> properties)
        {
            // Holds only the properties passed in this call, keyed case-insensitively. Fields
            // naming other existing custom properties therefore find nothing and stay as they are.
            var mergedProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            var customPart = doc.CustomFilePropertiesPart;
            if (customPart == null)
            {
                customPart = doc.AddCustomFilePropertiesPart();
                customPart.Properties = new Properties();
            }

            var props = customPart.Properties;
            if (props == null)
            {
                props = new Properties();
                customPart.Properties = props;
            }

            foreach (var property in properties)
            {
                // Blank or whitespace-only keys are dropped, and null values are stored as empty
                // strings.
                if (string.IsNullOrWhiteSpace(property.Key))
                    continue;

                var value = property.Value ?? string.Empty;
                // Matching ignores case, so "Title" updates an existing "TITLE". Likewise, a
                // caller dictionary holding both "Title" and "title" writes both into one
                // property, and the later entry wins.
                var existing = props.Elements<CustomDocumentProperty>()
                    .FirstOrDefault(p => string.Equals((string)p.Name, property.Key, StringComparison.InvariantCultureIgnoreCase));

                if (existing != null)
                {
                    existing.VTLPWSTR = new VTLPWSTR(value);
                    // The key uses the name already stored in the document, not the caller's
                    // spelling.
                    mergedProperties[(string)existing.Name] = value;
                    continue;
                }

                var prop = new CustomDocumentProperty
                {
                    Name = property.Key,
                    FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}",
                    PropertyId = GetNextPropertyId(props),
                    VTLPWSTR = new VTLPWSTR(value)
                };
                props.AppendChild(prop);
                mergedProperties[property.Key] = value;
            }
            props.Save();
            return mergedProperties;
        }

        private int GetNextPropertyId(Properties props)
        {
            var maxId = props.Elements<CustomDocumentProperty>()
                .Select(p => (p.PropertyId?.Value))
                .Where(id => id != null)
                .DefaultIfEmpty(1)
                .Max();

            // DefaultIfEmpty(1) makes an empty list yield 1, and Math.Max raises any result below
            // 2 to 2. So the first property gets 2, and existing ids 2 and 5 give 6.
            return Math.Max(2, maxId.GetValueOrDefault(1) + 1);
        }

        private void UpdateAllFields(
            WordprocessingDocument doc,
            Dictionary<string, string> properties)
        {
            // Without a main part there are no headers, footers or notes to reach either, so
            // nothing is touched.
            if (doc.MainDocumentPart == null)
                return;

            UpdateFieldsInPart(doc.MainDocumentPart, properties);

            foreach (var headerPart in doc.MainDocumentPart.HeaderParts)
                UpdateFieldsInPart(headerPart, properties);

            foreach (var footerPart in doc.MainDocumentPart.FooterParts)
                UpdateFieldsInPart(footerPart, properties);

            if (doc.MainDocumentPart.FootnotesPart != null)
                UpdateFieldsInPart(doc.MainDocumentPart.FootnotesPart, properties);

            if (doc.MainDocumentPart.EndnotesPart != null)
                UpdateFieldsInPart(doc.MainDocumentPart.EndnotesPart, properties);

            if (doc.MainDocumentPart.WordprocessingCommentsPart != null)
                UpdateFieldsInPart(doc.MainDocumentPart.WordprocessingCommentsPart, properties);
        }

        private void UpdateFieldsInPart(
            OpenXmlPart part,
            Dictionary<string, string> properties)
        {
            if (part == null)
                return;

            string xml;
            // The whole part is read into a string before parsing, so the stream is closed before
            // any write reopens it.
            using (var stream = new StreamReader(part.GetStream()))
            {
                xml = stream.ReadToEnd();
            }

            if (string.IsNullOrWhiteSpace(xml))
                return;

            // PreserveWhitespace keeps the spacing inside w:t text intact across the round trip.
            var xdoc = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);
            var paragraphs = xdoc.Descendants(w + "p").ToList();
            bool isUpdated = false;

            foreach (var paragraph in paragraphs)
            {
                // Paragraphs are snapshotted with ToList because field processing removes and
                // inserts runs inside them.
                if (ProcessParagraphFieldsXml(paragraph, properties))
                    isUpdated = true;
            }

            if (ProcessDrawingTextTokensXml(xdoc, properties))
                isUpdated = true;

            if (ProcessFldSimpleFieldsXml(xdoc, properties))
                isUpdated = true;

            if (isUpdated)
            {
                // FileMode.Create truncates the part, so the saved XML fully replaces the old
                // content.
                using (var writer = new StreamWriter(part.GetStream(FileMode.Create)))
                {
                    xdoc.Save(writer, SaveOptions.DisableFormatting);
                }
            }
        }

        /// <summary>
        /// DrawingML namespace, used for the text of shapes and text boxes.
        /// </summary>
        private static readonly XNamespace a = "http://schemas.openxmlformats.org/drawingml/2006/main";

        private bool ProcessDrawingTextTokensXml(XDocument xdoc, Dictionary<string, string> properties)
        {
            bool isUpdated = false;

            // A token must fill the whole a:t element. A name split across several a:t elements,
            // or surrounded by other text, is not recognised.
            foreach (var textElement in xdoc.Descendants(a + "t").ToList())
            {
                if (textElement == null) continue;

                var value = textElement.Value;
                if (string.IsNullOrWhiteSpace(value)) continue;

                string propertyName = null;

                // {name}
                if (value.Length >= 3 && value[0] == '{' && value[value.Length - 1] == '}')
                {
                    propertyName = value.Substring(1, value.Length - 2);
                }
                // ${name}
                else if (value.Length >= 4 && value.StartsWith("${") && value.EndsWith("}"))
                {
                    propertyName = value.Substring(2, value.Length - 3);
                }

                if (string.IsNullOrWhiteSpace(propertyName))
                    continue;

                // Inner spaces are trimmed, so "{ Title }" looks up "Title".
                propertyName = propertyName.Trim();

                if (properties.TryGetValue(propertyName, out var newValue))
                {
                    textElement.Value = newValue ?? string.Empty;
                    isUpdated = true;
                }
            }

            return isUpdated;
        }

        private bool ProcessParagraphFieldsXml(XElement paragraph, Dictionary<string, string> properties)
        {
            // Runs inside tracked deletions or moves are left out, so removed text is never read
            // as field code or result.
            var runs = paragraph.Descendants(w + "r")
                .Where(r => !IsInDeletedContent(r))
                .ToList();
            bool isUpdated = false;

            for (int i = 0; i < runs.Count; i++)
            {
                var fldChar = runs[i].Element(w + "fldChar");
                if (fldChar == null)
                    continue;

                var fieldType = (string)fldChar.Attribute(w + "fldCharType");
                if (fieldType != "begin")
                    continue;

                // A successful update removes and inserts runs, which makes the indices in runs
                // stale. The list is rebuilt and the scan restarts from 0, since the for increment
                // turns -1 into 0. This ends because a field that already shows its value returns
                // false.
                if (ProcessFieldXml(paragraph, runs, i, properties))
                {
                    isUpdated = true;
                    runs = paragraph.Descendants(w + "r")
                        .Where(r => !IsInDeletedContent(r))
                        .ToList();
                    i = -1;
                }
            }

            return isUpdated;
        }

        private bool ProcessFieldXml(XElement paragraph, List<XElement> runs, int startIndex, Dictionary<string, string> properties)
        {
            string instruction = string.Empty;
            XElement separateRun = null;
            XElement endRun = null;
            int separateIndex = -1;
            int endIndex = -1;
            int nestedLevel = 0;

            // nestedLevel counts begin markers of inner fields. Their separate and end markers and
            // their instruction text are skipped, so only the outer field's parts are recorded.
            for (int i = startIndex; i < runs.Count; i++)
            {
                var run = runs[i];
                var fldChar = run.Element(w + "fldChar");

                if (fldChar != null)
                {
                    var fieldType = (string)fldChar.Attribute(w + "fldCharType");

                    if (fieldType == "begin")
                    {
                        if (i != startIndex)
                            nestedLevel++;
                    }
                    else if (fieldType == "end")
                    {
                        if (nestedLevel > 0)
                        {
                            nestedLevel--;
                            // The continue also skips instrText collection on this run, because it
                            // closes an inner field.
                            continue;
                        }

                        endRun = run;
                        endIndex = i;
                        break;
                    }
                    else if (fieldType == "separate" && nestedLevel == 0)
                    {
                        separateRun = run;
                        separateIndex = i;
                    }
                }

                if (nestedLevel == 0)
                {
                    var instrText = run.Element(w + "instrText");
                    if (instrText != null)
                    {
                        string fragment = instrText.Value;
                        // Fragments are joined as written, so "DOC" + "PROPERTY" becomes
                        // "DOCPROPERTY" when Word splits a word across runs.
                        instruction += fragment;
                    }
                }
            }

            // A begin with no matching end in this paragraph leaves the field alone.
            if (endRun == null || endIndex <= startIndex)
                return false;

            var propertyName = ParsePropertyName(instruction);
            if (propertyName == null)
                return false;

            // Both the separated and unseparated branches below compare before writing and return
            // false when the shown text already equals the value.
            if (!properties.TryGetValue(propertyName, out var newValue))
                return false;

            newValue = newValue ?? string.Empty;
            var normalizedNewValue = NormalizeLineBreaks(newValue);

            // A field with a separate marker already has a cached result, which is replaced in
            // place. Without one, a separate marker and result are created.
            if (separateRun != null && separateIndex >= 0 && endIndex > separateIndex)
            {
                return UpdateFieldWithExistingSeparator(
                    runs,
                    separateRun,
                    separateIndex,
                    endIndex,
                    newValue,
                    normalizedNewValue);
            }

            return MaterializeFieldWithoutSeparator(
                runs,
                startIndex,
                endRun,
                endIndex,
                newValue,
                normalizedNewValue);
        }

        private bool UpdateFieldWithExistingSeparator(
            List<XElement> runs,
            XElement separatorRun,
            int separatorIndex,
            int endIndex,
            string newValue,
            string normalizedNewValue)
        {
            // The runs strictly between the separator and the end form the currently displayed
            // result.
            var currentValue = runs
                .Skip(separatorIndex + 1)
                .Take(endIndex - separatorIndex - 1);

            // Comparison uses the normalised value because ExtractRunTextWithBreaks reports w:br
            // as '\n'.
            if (string.Equals(ExtractRunTextWithBreaks(currentValue), normalizedNewValue, StringComparison.Ordinal))
                return false;

            // The first result run that has formatting is used, falling back to the separator
            // run's, so the new text keeps the old look.
            XElement runProperties = null;
            for (int i = separatorIndex + 1; i < endIndex; i++)
            {
                runProperties = runs[i].Element(w + "rPr");
                if (runProperties != null)
                    break;
            }

            if (runProperties == null)
                runProperties = separatorRun.Element(w + "rPr");

            // Index-based removal relies on runs still matching the paragraph; the caller rebuilds
            // the list afterwards.
            for (int i = separatorIndex + 1; i < endIndex; i++)
                runs[i].Remove();

            var textRun = CreateTextRun(newValue, runProperties);
            separatorRun.AddAfterSelf(textRun);
            return true;
        }

        private bool MaterializeFieldWithoutSeparator(
            List<XElement> runs,
            int startIndex,
            XElement endRun,
            int endIndex,
            string newValue,
            string normalizedNewValue)
        {
            // With no separator, any plain runs between begin and end count as the current result.
            // Runs carrying instrText or fldChar belong to the field code and are kept.
            var currentRuns = runs
                .Skip(startIndex + 1)
                .Take(endIndex - startIndex - 1)
                .Where(r => r.Element(w + "instrText") == null && r.Element(w + "fldChar") == null);

            if (string.Equals(ExtractRunTextWithBreaks(currentRuns), normalizedNewValue, StringComparison.Ordinal))
                return false;

            XElement runProperties = null;
            for (int i = startIndex + 1; i < endIndex; i++)
            {
                if (runs[i].Element(w + "instrText") != null || runs[i].Element(w + "fldChar") != null)
                    continue;

                runProperties = runs[i].Element(w + "rPr");
                if (runProperties != null)
                    break;
            }

            // If no plain run has formatting, the first formatting found on any run from begin to
            // end inclusive is used, for example the instruction run's.
            if (runProperties == null)
            {
                for (int i = startIndex; i <= endIndex; i++)
                {
                    runProperties = runs[i].Element(w + "rPr");
                    if (runProperties != null)
                        break;
                }
            }

            for (int i = startIndex + 1; i < endIndex; i++)
            {
                if (runs[i].Element(w + "instrText") == null && runs[i].Element(w + "fldChar") == null)
                    runs[i].Remove();
            }

            // The new separate marker and the text run are inserted just before the end run,
            // giving begin, instruction, separate, result, end.
            var newBeginRun = new XElement(w + "r", new XElement(w + "fldChar", new XAttribute(w + "fldCharType", "separate")));
            var textRun = CreateTextRun(newValue, runProperties);
            endRun.AddBeforeSelf(newBeginRun, textRun);
            return true;
        }

        private XElement CreateTextRun(string value, XElement rPr)
        {
            var run = new XElement(w + "r");

            if (rPr != null)
                run.Add(new XElement(rPr));

            AppendMultilineText(run, value);
            return run;
        }

        private static bool IsInDeletedContent(XElement element)
        {
            // w:del and w:moveFrom wrap tracked deletions and moved-away text; anything under them
            // is treated as gone.
            return element.Ancestors(w + "del").Any()
                || element.Ancestors(w + "moveFrom").Any();
        }

        private bool ProcessFldSimpleFieldsXml(XDocument xdoc, Dictionary<string, string> properties)
        {
            bool isUpdated = false;
            var simpleFields = xdoc.Descendants(w + "fldSimple")
                .Where(f => !IsInDeletedContent(f))
                .ToList();

            foreach (var fldSimple in simpleFields)
            {
                // A fldSimple holds its instruction in the w:instr attribute and its result as
                // child runs.
                var instr = (string)fldSimple.Attribute(w + "instr");
                var propertyName = ParsePropertyName(instr);

                if (propertyName == null || !properties.TryGetValue(propertyName, out var newValue))
                    continue;

                newValue = newValue ?? string.Empty;
                var normalizedNewValue = NormalizeLineBreaks(newValue);

                var currentRuns = fldSimple.Descendants(w + "r").Where(r => !IsInDeletedContent(r));
                if (string.Equals(ExtractRunTextWithBreaks(currentRuns), normalizedNewValue, StringComparison.Ordinal))
                    continue;

                var runProperties = fldSimple
                    .Descendants(w + "r")
                    .Where(r => !IsInDeletedContent(r))
                    .Select(r => r.Element(w + "rPr"))
                    .FirstOrDefault(p => p != null);

                // All child nodes, including any tracked deletions inside the field, are replaced
                // by one run.
                fldSimple.RemoveNodes();
                fldSimple.Add(CreateTextRun(newValue, runProperties));
                isUpdated = true;
            }

            return isUpdated;
        }

        private void AppendMultilineText(XElement run, string value)
        {
            // Example: "a\r\nb " gives w:t "a", then w:br, then w:t "b " with
            // xml:space="preserve". A trailing newline yields a final empty w:t, and an empty
            // value yields one empty w:t.
            value = NormalizeLineBreaks(value);
            var parts = value.Split('\n');

            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                var textElement = new XElement(w + "t", part);

                // Without xml:space="preserve", leading or trailing spaces in w:t may be dropped
                // when the document is read.
                if (!string.IsNullOrEmpty(part) && (part.StartsWith(" ") || part.EndsWith(" ")))
                {
                    textElement.SetAttributeValue(xml + "space", "preserve");
                }

                run.Add(textElement);

                // Break must be emitted between text chunks.
                if (i < parts.Length - 1)
                {
                    run.Add(new XElement(w + "br"));
                }
            }
        }

        /// <summary>
        /// WordprocessingML main namespace, used for paragraphs, runs, text, breaks and field
        /// markers.
        /// </summary>
        private static readonly XNamespace w = 
            "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>
        /// Namespace bound to the reserved xml: prefix, needed to write xml:space.
        /// </summary>
        private static readonly XNamespace xml = 
            "http://www.w3.org/XML/1998/namespace";

        // Extracts readable text from runs preserving <w:br/> as '\n'.
        private string ExtractRunTextWithBreaks(IEnumerable<XElement> runs)
        {
            var builder = new List<string>();

            foreach (var run in runs)
            {
                // Only direct w:t and w:br children are read, matching what AppendMultilineText
                // writes. Tabs and other run content are ignored, so such runs compare as
                // different and get rewritten.
                foreach (var node in run.Nodes())
                {
                    if (node is XElement element)
                    {
                        if (element.Name == w + "t")
                            builder.Add(element.Value);
                        else if (element.Name == w + "br")
                            builder.Add("\n");
                    }
                }
            }

            return string.Concat(builder);
        }

        private string NormalizeLineBreaks(string value)
        {
            // "\r\n" is replaced before lone "\r"; the reverse order would turn each CRLF into two
            // newlines.
            return (value ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n");
        }

        /// <summary>
        /// Accepts a quoted name, which may contain spaces, or an unquoted one ending at whitespace
        /// or a backslash switch, so "DOCPROPERTY Title \* MERGEFORMAT" gives "Title". Matching
        /// ignores case.
        /// </summary>
        private static readonly Regex DocPropertyRegex = new Regex(
            "\\bDOCPROPERTY\\b\\s+(?:\"(?<name>[^\"]+)\"|(?<name>[^\\s\\\\]+))",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private string ParsePropertyName(string instruction)
        {
            if (string.IsNullOrWhiteSpace(instruction))
                return null;

            // Whitespace is collapsed first, so field code split over runs or lines matches. This
            // also turns a quoted "Project  Name" into "Project Name".
            instruction = Regex.Replace(instruction, "\\s+", " ").Trim();

            var match = DocPropertyRegex.Match(instruction);
            if (!match.Success)
                return null;

            var propertyName = match.Groups["name"]?.Value?.Trim();

            if (!string.IsNullOrWhiteSpace(propertyName))
                return propertyName;

            return null;
        }

    }
}
