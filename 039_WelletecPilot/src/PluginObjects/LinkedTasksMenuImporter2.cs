/*
 * Fetches the optional MEF export of the menu for the LinkedTasksContext2 view. After imports are
 * satisfied, it wraps that export in CrossDomainMenu for GetImport to return.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class LinkedTasksMenuImporter2 : IPartDefinitionImporter<IMenu<LinkedTasksContext2>>
    {
        [Import(typeof(IMenu<LinkedTasksContext2>), AllowDefault = true)]
        private IMenu<LinkedTasksContext2> _menu;

        public IMenu<LinkedTasksContext2> GetImport()
        {
            return _menu;
        }

        /// <summary>
        /// Only a non-null menu is wrapped, so a missing export stays null. GetImport called
        /// earlier returns the raw menu instead of the wrapper.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_menu != null)
                _menu = new CrossDomainMenu<LinkedTasksContext2>(_menu);
        }
    }
}
