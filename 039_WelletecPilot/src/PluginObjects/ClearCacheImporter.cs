/*
 * Fetches the optional MEF export of the cache-clearing service. Once imports are satisfied, it
 * replaces that export with a CrossDomainClearCache wrapper, which GetImport then returns.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK.ClearCache;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class ClearCacheImporter : IPartDefinitionImporter<IClearCache>
    {
        [Import(typeof(IClearCache), AllowDefault = true)]
        private IClearCache _clearCache;

        public IClearCache GetImport()
        {
            return _clearCache;
        }

        /// <summary>
        /// A missing export stays null, so GetImport returns null. Any GetImport call made before
        /// this method runs gets the unwrapped export.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_clearCache != null)
                _clearCache = new CrossDomainClearCache(_clearCache);
        }
    }
}
