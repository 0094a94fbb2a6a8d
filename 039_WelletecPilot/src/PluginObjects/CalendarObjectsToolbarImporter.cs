/*
 * Fetches the optional MEF export of the toolbar for the calendar objects view and returns it
 * unchanged from GetImport.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class CalendarObjectsToolbarImporter : IPartDefinitionImporter<IToolbar<CalendarObjectsViewContext>>
    {
        /// <summary>
        /// AllowDefault leaves this null when nothing is exported. No wrapping step follows, so
        /// callers get either the raw export or null.
        /// </summary>
        [Import(typeof(IToolbar<CalendarObjectsViewContext>), AllowDefault = true)]
        private IToolbar<CalendarObjectsViewContext> _toolbar;

        public IToolbar<CalendarObjectsViewContext> GetImport()
        {
            return _toolbar;
        }

        public void OnImportsSatisfied()
        {
        }
    }
}
