using System;
using System.Reflection;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    /// <summary>
    /// Reads the extension's name and version from its assembly, the package's .ext2.dll (or the
    /// older .ext.dll) file, as the extensions loader finds the extension in a folder.
    /// </summary>
    internal class Ext2ExtensionInfoExtractor : IExtensionInfoExtractor
    {
        public bool IsFeasibleConfigurationFile(string filename)
        {
            return filename.EndsWith(".ext2.dll", StringComparison.OrdinalIgnoreCase)
                   || filename.EndsWith(".ext.dll", StringComparison.OrdinalIgnoreCase);
        }

        public (ExtractedExtensionInfo, string) GetInfo(string extractedInfoFileName, string zipFileName)
        {
            try
            {
                var assemblyName = AssemblyName.GetAssemblyName(extractedInfoFileName);
                return (new ExtractedExtensionInfo(assemblyName.Name, assemblyName.Version?.ToString()), null);
            }
            catch (Exception e)
            {
                return (null, e.Message);
            }
        }
    }
}
