/*
 * Fetches the optional MEF export of the system tray menu and wraps it in
 * CrossDomainSystemTrayMenu before GetImport hands it out.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class SystemTrayMenuImporterOld : IPartDefinitionImporter<ISystemTrayMenu>
    {
        [Import(typeof(ISystemTrayMenu), AllowDefault = true)]
        private ISystemTrayMenu _systemTrayMenu;

        public ISystemTrayMenu GetImport()
        {
            return _systemTrayMenu;
        }

        /// <summary>
        /// The wrapper is built only for a non-null export. Calls to GetImport before this method
        /// return the raw menu.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_systemTrayMenu != null)
                _systemTrayMenu = new CrossDomainSystemTrayMenu(_systemTrayMenu);
        }
    }
}
