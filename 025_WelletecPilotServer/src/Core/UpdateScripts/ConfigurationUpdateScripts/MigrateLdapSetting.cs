/*
 * Moves LDAP search parameters from a separate ldapServerSettings.xml in the given directory into
 * the supplied configuration document. When that file is missing, nothing changes. Otherwise the
 * LDAP node is found by XPath or created under the root element. A new Parameters element is then
 * appended to it, holding only the non-empty known attributes of the old file's first Parameters
 * element. AddAttribute builds each attribute through the configuration document so it can be
 * attached to that document's node, and nothing is written back to disk here.
 */
using System;
using System.IO;
using System.Xml;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;

namespace Welletec.Pilot.Server.Core.UpdateScripts.ConfigurationUpdateScripts
{
    public class MigrateLdapSetting
    {
        /// <summary>
        /// This is a descendant search, so SelectSingleNode with this path returns the first
        /// Parameters element at any depth of the old file, not only at its root.
        /// </summary>
        internal const string xPathParameters = @"//Parameters";

        public void Update(XmlDocument configuration, string directory, string ldapNodePath, string ldapNodeName)
        {
            // A null directory becomes empty, and Path.Combine then returns the bare file name,
            // which resolves against the process's current directory.
            var path = Path.Combine(directory ?? string.Empty, @"ldapServerSettings.xml");
            if (!File.Exists(path))
            {
                return;
            }

            var oldFileDoc = new XmlDocument();
            // With no resolver set, the loader does not fetch external DTDs or entities that the
            // file refers to.
            oldFileDoc.XmlResolver = null;
            // Malformed XML makes Load throw and nothing here catches it, so the configuration is
            // still untouched and the caller gets the exception.
            oldFileDoc.Load(path);
            var oldFileParameters = oldFileDoc.SelectSingleNode(xPathParameters);
            var ldapNode = configuration.SelectSingleNode(ldapNodePath);
            if (ldapNode == null)
            {
                // This fallback runs only when the path finds nothing; the new element is appended
                // to the root, so the configuration must have a DocumentElement.
                ldapNode = configuration.CreateElement(ldapNodeName);
                configuration.DocumentElement.AppendChild(ldapNode);
            }

            // The element is appended even when it stays empty because the old file has no
            // Parameters element; an existing Parameters child of the LDAP node is not replaced,
            // so a second run adds another one.
            var parametersNode = configuration.CreateElement("Parameters");
            if (oldFileParameters != null)
            {
                var loginValue = oldFileParameters.Attributes["Login"]?.Value;
                // A missing attribute gives null through ?. and an empty one is skipped, so no
                // empty attributes are copied.
                if (!String.IsNullOrEmpty(loginValue))
                    AddAttribute("Login", loginValue, configuration, parametersNode);
                // DisplayName and FullName both feed the FullName attribute; Attributes.Append
                // replaces an attribute of the same name, so when both are set, the FullName
                // value, added second, wins.
                var displayNameValue = oldFileParameters.Attributes["DisplayName"]?.Value;
                if (!String.IsNullOrEmpty(displayNameValue))
                    AddAttribute("FullName", displayNameValue, configuration, parametersNode);
                var fullNameValue = oldFileParameters.Attributes["FullName"]?.Value;
                if (!String.IsNullOrEmpty(fullNameValue))
                    AddAttribute("FullName", fullNameValue, configuration, parametersNode);
                var positionValue = oldFileParameters.Attributes["Position"]?.Value;
                if (!String.IsNullOrEmpty(positionValue))
                    AddAttribute("Position", positionValue, configuration, parametersNode);
                var mailValue = oldFileParameters.Attributes["Mail"]?.Value;
                if (!String.IsNullOrEmpty(mailValue))
                    AddAttribute("Mail", mailValue, configuration, parametersNode);
                var phoneValue = oldFileParameters.Attributes["Phone"]?.Value;
                if (!String.IsNullOrEmpty(phoneValue))
                    AddAttribute("Phone", phoneValue, configuration, parametersNode);
                var accountLockValue = oldFileParameters.Attributes["AccountLock"]?.Value;
                if (!String.IsNullOrEmpty(accountLockValue))
                    AddAttribute("AccountLock", accountLockValue, configuration, parametersNode);
                var scopeValue = oldFileParameters.Attributes["Scope"]?.Value;
                if (!String.IsNullOrEmpty(scopeValue))
                    AddAttribute("Scope", scopeValue, configuration, parametersNode);
                var filterValue = oldFileParameters.Attributes["Filter"]?.Value;
                if (!String.IsNullOrEmpty(filterValue))
                    AddAttribute("Filter", filterValue, configuration, parametersNode);
                var distinguishedNameValue = oldFileParameters.Attributes["DistinguishedName"]?.Value;
                if (!String.IsNullOrEmpty(distinguishedNameValue))
                    AddAttribute("DistinguishedName", distinguishedNameValue, configuration, parametersNode);
                var maxSearchResultsValue = oldFileParameters.Attributes["MaxSearchResults"]?.Value;
                if (!String.IsNullOrEmpty(maxSearchResultsValue))
                    AddAttribute("MaxSearchResults", maxSearchResultsValue, configuration, parametersNode);
            }

            ldapNode.AppendChild(parametersNode);
        }

        /// <summary>
        /// The attribute has to be created by the document that owns newNode, because appending a
        /// node from another document throws.
        /// </summary>
        private static void AddAttribute(string name, string value, XmlDocument newDoc, XmlNode newNode)
        {
            var attribute = newDoc.CreateAttribute(name);
            attribute.Value = value;
            newNode.Attributes.Append(attribute);
        }
    }
}
