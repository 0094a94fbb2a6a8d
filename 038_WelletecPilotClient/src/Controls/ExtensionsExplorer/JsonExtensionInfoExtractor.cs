using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    /// <summary>
    /// Reads the extension's name and version from the Name and Version members of a JSON
    /// configuration file in the package (not the .NET build's deps or runtimeconfig files).
    /// </summary>
    internal class JsonExtensionInfoExtractor : IExtensionInfoExtractor
    {
        public bool IsFeasibleConfigurationFile(string filename)
        {
            return filename.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
                   && !filename.EndsWith(".deps.json", StringComparison.OrdinalIgnoreCase)
                   && !filename.EndsWith(".runtimeconfig.json", StringComparison.OrdinalIgnoreCase);
        }

        public (ExtractedExtensionInfo, string) GetInfo(string extractedInfoFileName, string zipFileName)
        {
            try
            {
                var json = JObject.Parse(File.ReadAllText(extractedInfoFileName));
                var name = (string)json.GetValue("Name", StringComparison.OrdinalIgnoreCase);
                if (string.IsNullOrEmpty(name))
                    return (null, null);

                return (new ExtractedExtensionInfo(name, (string)json.GetValue("Version", StringComparison.OrdinalIgnoreCase)), null);
            }
            catch (Exception e)
            {
                return (null, e.Message);
            }
        }
    }
}
