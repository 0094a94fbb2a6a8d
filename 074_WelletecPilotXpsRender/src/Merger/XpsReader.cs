/*
 * Copies XML node by node from a reader to a writer and rewrites attribute values that refer to
 * known resources. The resource map is rekeyed by file name, the text after the last slash. Any
 * attribute value whose file name matches a key is replaced by that entry's value. Elements, text
 * and whitespace are copied; other node types, such as comments, CDATA and processing
 * instructions, are dropped. Because of the do/while, the reader must already sit on the first
 * node to copy.
 */
using System.Collections.Generic;
using System.Xml;

namespace Welletec.Pilot.XpsRender.Merger
{
    public class XpsReader
    {
       
        public static void RenameResource(XmlReader reader, XmlWriter writer, Dictionary<string, string> resources)
        {
            // Two keys with the same file name in different folders, such as "/a/x.png" and
            // "/b/x.png", make Add throw.
            var resourceDict = new Dictionary<string, string>();
            foreach (var resource in resources)
            {
                var fileName = GetFileName(resource.Key);
                resourceDict.Add(fileName, resource.Value);
            }

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                        WriteAttributes(writer, reader, resourceDict);
                        // An empty element produces no EndElement node, so it is closed here.
                        if (reader.IsEmptyElement)
                        {
                            writer.WriteEndElement();
                        }
                        break;
                    case XmlNodeType.Text:
                        writer.WriteString(reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        writer.WriteEndElement();
                        break;
                    case XmlNodeType.Whitespace:
                        writer.WriteWhitespace(reader.Value);
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        writer.WriteWhitespace(reader.Value);
                        break;
                    default:
                        break;
                }
            }
            while (reader.Read());
        }

        public static void WriteAttributes(XmlWriter writer, XmlReader reader, Dictionary<string,string> resources)
        {
            // For an element, the reader moves onto its first attribute and recurses into the
            // copying branch. MoveToElement then returns it to the element, so the IsEmptyElement
            // check and the next Read continue from the right node.
            if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.XmlDeclaration)        
            {
                if (!reader.MoveToFirstAttribute()) 
                    return;

                WriteAttributes(writer, reader, resources);
                reader.MoveToElement();
            }
            else
            {
                do
                {
                    writer.WriteStartAttribute(reader.LocalName, reader.NamespaceURI);
                    // Each piece of the attribute value returned by ReadAttributeValue is matched
                    // and written on its own.
                    while (reader.ReadAttributeValue())
                    {
                        // Only the file name is compared, so "../Resources/img.png" matches the
                        // key "img.png" and is replaced by that entry's full value.
                        var fileName = GetFileName(reader.Value);
                        if (resources.TryGetValue(fileName, out var newUri))
                        {
                            writer.WriteString(newUri);
                        }
                        else
                        {
                            writer.WriteString(reader.Value);
                        }
                    }
                    writer.WriteEndAttribute();
                } 
                while (reader.MoveToNextAttribute()); 
            }
        }

        public static string GetFileName(string uri)
        {
            // With no slash, LastIndexOf gives -1, the start becomes 0 and the whole string is
            // returned. "/Pages/1.fpage" gives "1.fpage".
            int lastSlashIndex = uri.LastIndexOf("/") + 1;
            return uri.Substring(lastSlashIndex, uri.Length - lastSlashIndex);
        }
    }
}
