/*
 * Picks a host for an extension directory by file pattern: any ".ext2.dll" file yields an
 * ExtensionHost, ".ext.dll" files alone throw NotSupportedException, and otherwise null is
 * returned.
 */
namespace Welletec.Pilot.PluginLoader.Loader
{
    using System;
    using System.IO;
    using System.Linq;
    using PluginObjects;

    public class ExtensionHostFactory : IExtensionHostFactory
    {
        public ExtensionHost GetExtensionHost(string directory, IExportsContainer exportsContainer, Guid extensionId)
        {
            if (Directory.GetFiles(directory, "*.ext2.dll").Any())
            {
                return new ExtensionHost(directory, "*.ext2.dll", exportsContainer, extensionId);
            }

            // Checked only after ".ext2.dll", so a directory holding both kinds still loads.
            if (Directory.GetFiles(directory, "*.ext.dll").Any())
            {
                throw new NotSupportedException(".ext.dll extensions are not supported anymore. Use .ext2.dll instead");
            }

            return null;
        }
    }
}
