/*
 * Checks configuration file names and extracts extension info, plus a string, from a zip file.
 */
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    internal interface IExtensionInfoExtractor
    {
        bool IsFeasibleConfigurationFile(string filename);
        (ExtractedExtensionInfo, string) GetInfo(string extractedInfoFileName, string zipFileName);
    }
}
