/*
 * Fetches the optional MEF export of the task context menu and wraps it in
 * CrossDomainTaskContextMenu once imports are satisfied.
 */
using System;
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// The Obsolete mark makes references to this type raise a compiler warning, but the import
    /// itself still works.
    /// </summary>
    [ImportPartDefinitionType]
    [Obsolete]
    internal class TaskContextMenuImporter : IPartDefinitionImporter<ITaskContextMenu>
    {
        [Import(typeof(ITaskContextMenu), AllowDefault = true)]
        private ITaskContextMenu _taskContextMenu;

        public ITaskContextMenu GetImport()
        {
            return _taskContextMenu;
        }

        /// <summary>
        /// A null export stays null, and GetImport returns the unwrapped menu until this method
        /// runs.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_taskContextMenu != null)
                _taskContextMenu = new CrossDomainTaskContextMenu(_taskContextMenu);
        }
    }
}
