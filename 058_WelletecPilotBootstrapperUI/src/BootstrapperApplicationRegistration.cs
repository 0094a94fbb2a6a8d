using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host (BootstrapperCore) loads the assembly that BootstrapperCore.config names and
// creates the class this attribute names.
[assembly: BootstrapperApplication(typeof(Welletec.Pilot.Bootstrapper.UI.BootstrapperApplication))]
