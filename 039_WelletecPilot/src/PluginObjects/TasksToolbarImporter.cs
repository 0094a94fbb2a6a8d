/*
 * Fetches the optional MEF export of the toolbar for the TasksViewContext view and wraps it in
 * CrossDomainToolbar before GetImport returns it.
 */
using System;
using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// The Obsolete mark makes the compiler warn on references to this type. It is imported and
    /// wrapped like the other importers.
    /// </summary>
    [ImportPartDefinitionType]
    [Obsolete]
    internal class TasksToolbarImporter : IPartDefinitionImporter<IToolbar<TasksViewContext>>
    {
        [Import(typeof(IToolbar<TasksViewContext>), AllowDefault = true)]
        private IToolbar<TasksViewContext> _toolbar;

        public IToolbar<TasksViewContext> GetImport()
        {
            return _toolbar;
        }

        /// <summary>
        /// A missing toolbar stays null. GetImport called earlier returns the unwrapped export.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_toolbar != null)
                _toolbar = new CrossDomainToolbar<TasksViewContext>(_toolbar);
        }
    }
}
