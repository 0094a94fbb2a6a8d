/*
 * Reads a named attribute of an XML node as text. The result is null when the node has no
 * attribute collection or lacks the attribute. When asked to, it instead throws an
 * XmlParsingException that names the source, the attribute and the node. The extension overload
 * fixes the source to "info.xml". XmlParsingException derives from PilotException and also offers
 * plain message and empty constructors.
 */
using System.Xml;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.ProjectImport
{
    public static class XmlAttrReader
    {
        public static string TryToGetAttribute(XmlNode node, AttributeNamesXml attrName, string source, bool throwException)
        {
            // XmlNode.Attributes is null for non-element nodes such as text or comments, so those
            // nodes yield null here instead of failing.
            var attr = node.Attributes?.GetNamedItem(attrName.ToString())?.Value;
            // Empty text counts as missing only for the decision to throw. Without throwing, the
            // empty string is returned as it is.
            if (string.IsNullOrEmpty(attr) && throwException)
            {
                throw new XmlParsingException(node, attrName.ToString(), source);
            }

            return attr;
        }

        /// <summary>
        /// The form the Enterprise import (070) calls on the nodes of the package's info.xml.
        /// </summary>
        public static string TryToGetAttribute(this XmlNode node, AttributeNamesXml attrName, bool throwException = false)
        {
            return TryToGetAttribute(node, attrName, "info.xml", throwException);
        }
    }

    public class XmlParsingException: PilotException
    {

        public XmlParsingException(XmlNode node, string attrName, string source)
            : base($"Error in {source}: invalid attribute \"{attrName}\" of node \"{node.Name}\"")
        {
        }

        public XmlParsingException(string message)
            : base(message)
        {
        }

        public XmlParsingException()
        {
        }
    }
}
