/*
 * Fetches the optional MEF export of the menu for the TasksViewContext view and replaces it with a
 * CrossDomainMenu wrapper, which GetImport then returns.
 */
using System;
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Marked Obsolete, so references to this type raise a compiler warning. The wrapping logic
    /// matches the TasksViewContext2 menu importer.
    /// </summary>
    [ImportPartDefinitionType]
    [Obsolete]
    internal class TasksMenuImporter : IPartDefinitionImporter<IMenu<TasksViewContext>>
    {
        [Import(typeof(IMenu<TasksViewContext>), AllowDefault = true)]
        private IMenu<TasksViewContext> _menu;

        public IMenu<TasksViewContext> GetImport()
        {
            return _menu;
        }

        /// <summary>
        /// Wrapping is skipped when nothing was exported, leaving null for callers.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_menu != null)
                _menu = new CrossDomainMenu<TasksViewContext>(_menu);
        }
    }
}
