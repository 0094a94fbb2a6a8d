/*
 * Writes a sample Burn data file beside the test assembly in UTF-16, as its XML declaration
 * states. It then checks what BundleInfoLoader and ApplicationDataProvider read from that file.
 * This covers the bundle's id and display name, the package ids in file order, a package's display
 * name, and the launch condition with its message. The finally block deletes the file, so the
 * shared base directory keeps no leftover data.
 */
using System;
using System.IO;
using Welletec.Pilot.Installer.Dialogs;
using Welletec.Pilot.Installer.Dialogs.Utilities;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The installer's dialogs (049) read the bundle from the data file Burn puts beside them
    /// (BootstrapperApplicationData.xml): its id, its name and its packages' names.
    /// </summary>
    public class InstallerBundleTests
    {
        /// <summary>
        /// The condition's "&gt;=" is stored escaped as "&amp;gt;=". The test expects it back as
        /// plain text, decoded by the XML parser.
        /// </summary>
        private const string Data = @"<?xml version='1.0' encoding='utf-16'?>
<BootstrapperApplicationData xmlns='http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData'>
  <WixBalCondition Condition='VersionNT &gt;= v6.1' Message='Windows 7 or later is needed.' />
  <WixBundleProperties DisplayName='Pilot-Client' LogPathVariable='WixBundleLog' Compressed='yes' Id='{6F1F1C3A-2E7B-4C55-9D0E-2B1C4A5D6E7F}' UpgradeCode='{00000000-0000-0000-0000-000000000001}' PerMachine='yes' />
  <WixPackageProperties Package='ClientMsi' Vital='yes' DisplayName='Pilot-Client (x64)' PackageType='Msi' />
  <WixPackageProperties Package='NetRuntime' Vital='yes' DisplayName='.NET Runtime' PackageType='Exe' />
</BootstrapperApplicationData>";

        [Fact]
        public void BundleAndItsPackagesFromTheDataFile()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootstrapperApplicationData.xml");
            // Encoding.Unicode writes UTF-16 little-endian with a byte-order mark, which agrees
            // with the declaration.
            File.WriteAllText(file, Data, System.Text.Encoding.Unicode);
            try
            {
                // Load takes no path and finds the file in the base directory, which is why it was
                // written there.
                var bundle = BundleInfoLoader.Load();

                Assert.Equal("{6F1F1C3A-2E7B-4C55-9D0E-2B1C4A5D6E7F}", bundle.BundleAttributes.Id);
                // Both readers must report the same bundle id from the same file.
                Assert.Equal(ApplicationDataProvider.GetBundleId(), bundle.BundleAttributes.Id);
                Assert.Equal("Pilot-Client", bundle.BundleAttributes.DisplayName);
                // ConvertAll keeps list order, so this also checks that packages come back in the
                // order the file lists them.
                Assert.Equal(new[] { "ClientMsi", "NetRuntime" }, bundle.Packages.ConvertAll(p => p.Id));
                Assert.Equal("Pilot-Client (x64)", bundle.Packages[0].DisplayName);
                // GetConditions is keyed by the condition text and yields the message shown when
                // that condition is not met.
                Assert.Equal("Windows 7 or later is needed.", ApplicationDataProvider.GetConditions()["VersionNT >= v6.1"]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
