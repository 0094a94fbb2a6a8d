using System.Collections.Generic;

namespace Welletec.Pilot.Installer.Dialogs.Utilities
{
    /// <summary>
    /// The bundle as its data file (BootstrapperApplicationData.xml) describes it: the bundle's own
    /// properties and its packages.
    /// </summary>
    public class BundleInfo
    {
        public BundleInfo()
        {
            BundleAttributes = new BundleAttributes();
            Packages = new List<PackageInfo>();
        }

        public BundleAttributes BundleAttributes { get; private set; }

        public List<PackageInfo> Packages { get; private set; }
    }

    /// <summary>
    /// WixBundleProperties: the bundle's id (its {GUID}) and the name it is shown under.
    /// </summary>
    public class BundleAttributes
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// WixPackageProperties: a package of the bundle, by its id and shown name.
    /// </summary>
    public class PackageInfo
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }
}
