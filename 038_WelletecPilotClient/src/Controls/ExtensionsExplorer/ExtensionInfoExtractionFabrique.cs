/*
 * Chooses the extractor for an extension by trying the extractors in list order, JSON first and
 * then Ext2, and taking the first one that finds any of the given paths to be its configuration
 * file. It returns that extractor with the matched path, or two nulls when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    internal class ExtensionInfoExtractionFabrique
    {
        private static readonly List<IExtensionInfoExtractor> _extractors = new List<IExtensionInfoExtractor>
        {
            new JsonExtensionInfoExtractor(),
            new Ext2ExtensionInfoExtractor()
        };

        internal static (IExtensionInfoExtractor, string) GetInfoExtractor(IEnumerable<string> filesPaths)
        {
            foreach (var extractor in _extractors)
            {
                var configFilePath = filesPaths.FirstOrDefault(path => extractor.IsFeasibleConfigurationFile(path));
                if (configFilePath != null)
                {
                    return (extractor, configFilePath);
                }
            }

            return (null, null);
        }
    }
}
