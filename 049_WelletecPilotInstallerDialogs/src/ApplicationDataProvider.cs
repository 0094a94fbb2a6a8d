/*
 * Reads the bootstrapper application data XML next to the running executable and pulls two things
 * from it: a map of condition text to message, and the bundle's Id. Each method loads and parses
 * the file on its own, so there is no call order to keep. Both methods load it with external
 * resolution switched off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Welletec.Pilot.Installer.Dialogs
{
    public class ApplicationDataProvider
    {
        /// <summary>
        /// Resolved against the application's base directory, not the current working directory.
        /// </summary>
        private const string cfgName = "BootstrapperApplicationData.xml";

        /// <summary>
        /// Maps each WixBalCondition element's Condition attribute to its Message attribute; two
        /// elements with the same condition text make Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<string, string> GetConditions()
        {
            var result = new Dictionary<string, string>();

            var appDataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cfgName);
            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the document
            // loads.
            doc.XmlResolver = null;
            doc.Load(appDataFile);
            var rootElement = doc.DocumentElement;
            if (rootElement != null)
            {
                // Matches by qualified tag name anywhere below the root, without a namespace
                // manager, unlike the XPath lookup in GetBundleId.
                XmlNodeList nodeList = rootElement.GetElementsByTagName("WixBalCondition");
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes != null)
                    {
                        var conditionAttr = node.Attributes["Condition"];
                        var messageAttr = node.Attributes["Message"];
                        result.Add(conditionAttr.Value, messageAttr.Value);
                    }
                }
            }

            return result;
        }

        public static string GetBundleId()
        {
            var appDataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cfgName);
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(appDataFile);
            var rootElement = doc.DocumentElement;
            if (rootElement == null)
                return string.Empty;

            // XPath does not match elements in a default namespace by bare name, so the namespace
            // gets an "ad" prefix for the query.
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("ad", "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData");
            var bundlePropertiesNode = rootElement.SelectSingleNode("//ad:WixBundleProperties", nsmgr);
            // An empty string, rather than an exception, is returned when the root, the
            // WixBundleProperties element or its attributes are missing.
            if (bundlePropertiesNode == null)
                return string.Empty;

            if (bundlePropertiesNode.Attributes == null)
                return string.Empty;

            var idAttr = bundlePropertiesNode.Attributes["Id"];
            return idAttr.Value;
        }
    }
}
