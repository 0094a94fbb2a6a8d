/*
 * Fetches the optional MEF export of the toolbar for the TasksViewContext2 view. After imports are
 * satisfied, it replaces that export with a CrossDomainToolbar wrapper, which GetImport then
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
    internal class TasksToolbarImporter2 : IPartDefinitionImporter<IToolbar<TasksViewContext2>>
    {
        [Import(typeof(IToolbar<TasksViewContext2>), AllowDefault = true)]
        private IToolbar<TasksViewContext2> _toolbar;

        public IToolbar<TasksViewContext2> GetImport()
        {
            return _toolbar;
        }

        /// <summary>
        /// The null check keeps an absent toolbar as null instead of wrapping nothing. Before this
        /// runs, GetImport yields the raw toolbar.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_toolbar != null)
                _toolbar = new CrossDomainToolbar<TasksViewContext2>(_toolbar);
        }
    }
}
