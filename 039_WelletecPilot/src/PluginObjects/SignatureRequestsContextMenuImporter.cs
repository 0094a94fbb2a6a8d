/*
 * Fetches the optional MEF export of the signature requests context menu and wraps it in
 * CrossDomainMenu once imports are satisfied, for GetImport to return.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class SignatureRequestsContextMenuImporter : IPartDefinitionImporter<IMenu<SignatureRequestsContext>>
    {
        [Import(typeof(IMenu<SignatureRequestsContext>), AllowDefault = true)]
        private IMenu<SignatureRequestsContext> _menu;

        public IMenu<SignatureRequestsContext> GetImport()
        {
            return _menu;
        }

        /// <summary>
        /// Only a non-null menu is wrapped, so callers get null when nothing is exported. Before
        /// this method runs, GetImport returns the raw menu.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_menu != null)
                _menu = new CrossDomainMenu<SignatureRequestsContext>(_menu);
        }
    }
}
