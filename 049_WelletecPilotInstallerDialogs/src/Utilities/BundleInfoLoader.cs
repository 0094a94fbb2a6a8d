/*
 * Loads the bundle data file from the application domain's base directory and fills a BundleInfo.
 * The Id and display name come from the first WixBundleProperties element, then one PackageInfo is
 * added per WixPackageProperties element, in document order.
 */
using System;
using System.IO;
using System.Xml;

namespace Welletec.Pilot.Installer.Dialogs.Utilities
{
    /// <summary>
    /// Reads BundleInfo from BootstrapperApplicationData.xml, which Burn puts beside the
    /// bootstrapper application's assembly.
    /// </summary>
    public static class BundleInfoLoader
    {
        private const string CfgName = "BootstrapperApplicationData.xml";
        private const string DataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        public static BundleInfo Load()
        {
            var doc = new XmlDocument();
            // With no resolver, external resources the file refers to are not fetched while it
            // loads.
            doc.XmlResolver = null;
            // A missing or malformed file throws here; nothing in this method catches it.
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CfgName));

            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            // XPath has no default namespace, so elements are matched through the ad prefix;
            // unprefixed names would match nothing.
            nsmgr.AddNamespace("ad", DataNamespace);

            var bundleInfo = new BundleInfo();
            var bundleNode = doc.SelectSingleNode("//ad:WixBundleProperties", nsmgr);
            if (bundleNode != null)
            {
                bundleInfo.BundleAttributes.Id = GetAttribute(bundleNode, "Id");
                bundleInfo.BundleAttributes.DisplayName = GetAttribute(bundleNode, "DisplayName");
            }

            foreach (XmlNode packageNode in doc.SelectNodes("//ad:WixPackageProperties", nsmgr))
            {
                bundleInfo.Packages.Add(new PackageInfo
                {
                    Id = GetAttribute(packageNode, "Package"),
                    DisplayName = GetAttribute(packageNode, "DisplayName"),
                });
            }

            return bundleInfo;
        }

        /// <summary>
        /// A missing attribute yields null instead of throwing.
        /// </summary>
        private static string GetAttribute(XmlNode node, string name)
        {
            var attribute = node.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }
    }
}
