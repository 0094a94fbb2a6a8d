/*
 * Fetches the optional MEF export of tabs for the document explorer details view. After imports
 * are satisfied, it swaps that export for a CrossDomainTabsExtension wrapper, which GetImport then
 * returns.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.TabsExtension;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Tabs;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class DocumentExplorerDetailsTabsImporter : IPartDefinitionImporter<ITabsExtension<DocumentExplorerDetailsTabsContext>>
    {
        [Import(typeof(ITabsExtension<DocumentExplorerDetailsTabsContext>), AllowDefault = true)]
        private ITabsExtension<DocumentExplorerDetailsTabsContext> _tabsExtension;

        public ITabsExtension<DocumentExplorerDetailsTabsContext> GetImport()
        {
            return _tabsExtension;
        }

        /// <summary>
        /// The null check keeps a missing export as null instead of wrapping nothing. Until this
        /// method runs, GetImport yields the raw tabs extension, so consumers should read it only
        /// afterwards.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_tabsExtension != null)
                _tabsExtension = new CrossDomainTabsExtension<DocumentExplorerDetailsTabsContext>(_tabsExtension);
        }
    }
}
