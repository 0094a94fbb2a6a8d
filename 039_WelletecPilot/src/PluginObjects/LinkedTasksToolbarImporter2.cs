/*
 * Fetches the optional MEF export of the toolbar for the LinkedTasksContext2 view. After imports
 * are satisfied, it replaces that export with a CrossDomainToolbar wrapper, which GetImport then
 * returns.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class LinkedTasksToolbarImporter2 : IPartDefinitionImporter<IToolbar<LinkedTasksContext2>>
    {
        [Import(typeof(IToolbar<LinkedTasksContext2>), AllowDefault = true)]
        private IToolbar<LinkedTasksContext2> _toolbar;

        public IToolbar<LinkedTasksContext2> GetImport()
        {
            return _toolbar;
        }

        /// <summary>
        /// Wrapping is skipped when nothing was exported, so callers see null. Before this runs,
        /// GetImport yields the raw toolbar.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_toolbar != null)
                _toolbar = new CrossDomainToolbar<LinkedTasksContext2>(_toolbar);
        }
    }
}
