/*
 * Copies an XPS package stream into a new in-memory package, including every part and
 * package-level relationship, and runs fixed-page parts through a streaming XML rewrite. PatchFont
 * echoes nodes to the writer while keeping a stack of attribute dictionaries for the open ancestor
 * elements. Each Glyphs element is read whole; if it has a parseable FontRenderingEmSize and a
 * RenderTransform, GlyphsPatcher.PatchFontSize receives the ancestors' RenderTransform values plus
 * the glyph's own, and its result replaces the glyph's RenderTransform. Cancellation is checked
 * before opening the package and before each part.
 */
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Tools
{
    static class XpsPatcher
    {
        public static Stream PatchXpsFonts(Stream originalStream, CancellationToken token)
        {
            return GetStreamWithPatchedFont(originalStream, token);
        }

        public static void CalculateFontSizeAndPatch(XmlReader reader, XmlWriter writer, List<Dictionary<string, string>> outerAttributes)
        {
            // ReadFrom consumes the whole Glyphs element and leaves the reader on the node after
            // it, which is why PatchFont skips its own Read after this call.
            var glyph = (XElement)XNode.ReadFrom(reader);
            var fontSize = glyph.Attributes().FirstOrDefault(a => a.Name.LocalName == "FontRenderingEmSize");
            double size;
            // The size is parsed with the invariant culture; if it is missing or cannot be parsed,
            // the glyph is written out unchanged.
            if (fontSize != null && double.TryParse(fontSize.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out size))
            {
                var transform = glyph.Attributes().FirstOrDefault(a => a.Name.LocalName == "RenderTransform");

                if (transform != null)
                {
                    // The list runs from the outermost ancestor to the innermost, with the glyph's
                    // own transform last; each transform is split on commas into its string
                    // components.
                    var values = GetTransformValues(outerAttributes);
                    values.Add(transform.Value.Split(','));

                    var rez = GlyphsPatcher.PatchFontSize(values, size);
                    var joinedPatched = string.Join(",", rez);

                    // Only the RenderTransform attribute is replaced; every other attribute and
                    // child of the glyph stays as it was read.
                    glyph.SetAttributeValue(transform.Name, joinedPatched);
                }
            }
            glyph.WriteTo(writer);
        }

        public static Dictionary<string, string> GetAttributes(XmlReader reader)
        {
            var ret = new Dictionary<string, string>();
            // Keys are qualified names, so prefixed attributes keep their prefix, and a repeated
            // name keeps the last value. The reader is left on the last attribute, and the next
            // Read still moves past the element.
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                ret[reader.Name] = reader.Value;
            }
            return ret;
        }

        private static List<string[]> GetTransformValues(List<Dictionary<string, string>> nodes)
        {
            var ret = new List<string[]>();
            foreach (var node in nodes)
            {
                string correction;
                // Only the attribute form of RenderTransform is collected; elements without it add
                // nothing to the list.
                if (node.TryGetValue("RenderTransform", out correction))
                {
                    ret.Add(correction.Split(','));
                }
            }
            return ret;
        }

        private static void PatchFont(XmlReader reader, XmlWriter writer, XpsNameTable nameTable)
        {
            // Stack of attribute sets, one per currently open non-empty element, outermost first.
            var correction = new List<Dictionary<string, string>>();
            
            bool read = true;
            do
            {
                // The current node is handled before Read is called. A fresh reader is at NodeType
                // None, which is ignored, and the Read at the bottom then moves to the first real
                // node.
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (nameTable.IsGlyphs(reader))
                            {
                                CalculateFontSizeAndPatch(reader, writer, correction);
                                // In a do-while, continue jumps to the condition and skips
                                // reader.Read(); read is still true, so the next pass handles the
                                // node that ReadFrom left the reader on.
                                continue;
                            }
                            
                            writer.WriteStartElement(reader.Name, reader.NamespaceURI);
                            writer.WriteAttributes(reader, true);
                            // Empty elements are closed right away and never pushed, because no
                            // EndElement will arrive for them.
                            if (reader.IsEmptyElement)
                            {
                                writer.WriteEndElement();
                            }
                            else
                            {
                                var attributes = GetAttributes(reader);
                                correction.Add(attributes);
                            }
                        }
                        break;
                    case XmlNodeType.Text:
                        writer.WriteString(reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        {
                            // While the writer is still in Prolog no element has been started, so
                            // there is nothing to close. Otherwise the innermost ancestor is
                            // popped; Glyphs elements were never pushed, and their end tags were
                            // consumed by ReadFrom.
                            if (writer.WriteState != WriteState.Prolog)
                            {
                                writer.WriteEndElement();
                                if (correction.Any())
                                {
                                    correction.RemoveAt(correction.Count - 1);
                                }
                            }
                        }
                        break;
                    case XmlNodeType.Whitespace:
                        writer.WriteWhitespace(reader.Value);
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        writer.WriteWhitespace(reader.Value);
                        break;

                    // These node kinds, including comments, CDATA and processing instructions, are
                    // not written to the output.
                    case XmlNodeType.None:
                        break;
                    case XmlNodeType.EndEntity:
                        break;
                    case XmlNodeType.XmlDeclaration:
                        break;
                    case XmlNodeType.Document:
                        break;
                    case XmlNodeType.DocumentType:
                        break;
                    case XmlNodeType.EntityReference:
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Entity:
                        break;
                    case XmlNodeType.Comment:
                        break;
                    case XmlNodeType.Notation:
                        break;
                    case XmlNodeType.DocumentFragment:
                        break;
                    case XmlNodeType.CDATA:
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        break;
                    default:
                        break;
                }
                read = reader.Read();
            } while (read);
        }

        private static Stream GetStreamWithPatchedFont(Stream originalStream, CancellationToken token)
        {
            // Cancellation before any work returns null instead of a stream.
            if (token.IsCancellationRequested)
            {
                return null;
            }

            // One name table is shared by every page reader so that the reference checks in
            // XpsNameTable hold for all of them.
            var table = new XpsNameTable();
            using (var xpsFile = Package.Open(originalStream, FileMode.Open, FileAccess.Read))
            {
                // Backs the output package; it is returned to the caller and not disposed here.
                var ms = new RegistrableMemoryStream();

                using (var dst = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite))
                {
                    foreach (var part in xpsFile.GetParts())
                    {
                        if (token.IsCancellationRequested)
                        {
                            // Returning here leaves the using block, so the destination package is
                            // disposed holding only the parts copied so far.
                            return ms;
                        }

                        // Every part keeps its URI and content type and is stored with maximum
                        // compression.
                        var dstPart = dst.CreatePart(part.Uri, part.ContentType, CompressionOption.Maximum);

                        // Only fixed-page markup is rewritten; all other parts, such as fonts and
                        // images, are copied byte for byte.
                        if (part.ContentType == "application/vnd.ms-package.xps-fixedpage+xml")
                        {
                            // External references are not resolved while reading. The writer uses
                            // Auto conformance and omits the XML declaration, so the page part is
                            // written without a declaration.
                            using (var src = part.GetStream())
                            using (var reader = new XmlTextReader(src, table) { XmlResolver = null })
                            using (var ms2 = dstPart.GetStream(FileMode.Create))
                            using (var writer = XmlWriter.Create(ms2, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = true }))
                            {
                                PatchFont(reader, writer, table);
                            }
                        }
                        else
                        {
                            using (var src = part.GetStream(FileMode.Open, FileAccess.Read))
                            using (var dstStream = dstPart.GetStream(FileMode.Open, FileAccess.Write))
                            {
                                src.CopyTo(dstStream);
                            }
                        }
                    }
                    // Package-level relationships are copied with their original Ids.
                    // GetRelationship throws InvalidOperationException when an Id is absent, and
                    // that is the signal to create it.
                    foreach (var r in xpsFile.GetRelationships())
                    {
                        try
                        {
                            dst.GetRelationship(r.Id);
                        }
                        catch (InvalidOperationException)
                        {
                            dst.CreateRelationship(r.TargetUri, r.TargetMode, r.RelationshipType, r.Id);
                        }
                    }
                }
                // By now the destination package has been disposed, which writes its contents into
                // ms before the stream is handed back.
                return ms;
            }
        }
    }
}
