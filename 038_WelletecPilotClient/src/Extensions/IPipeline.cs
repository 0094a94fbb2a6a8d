using System;

namespace Welletec.Pilot.Client.Extensions
{
    /// <summary>
    /// Managing extension installation and preinstallation checks at runtime.
    /// </summary>
    interface IPipeline : IDisposable
    {
        /// <summary>
        /// Folder the extension was installed into.
        /// </summary>
        string InstalledFolder { get; }

        /// <summary>
        /// Installs the extension described by spec.
        /// </summary>
        void Install(ExtensionSpecification spec);

        void Uninstall();
    }
}
