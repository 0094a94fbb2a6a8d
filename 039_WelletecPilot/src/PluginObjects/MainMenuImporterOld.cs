/*
 * Holds the optional IMainMenu import, and OnImportsSatisfied replaces a present one with a
 * CrossDomainMainMenu that wraps it; GetImport returns null when nothing was exported.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    class MainMenuImporterOld : IPartDefinitionImporter<IMainMenu>
    {
        [Import(typeof(IMainMenu), AllowDefault = true)]
        private IMainMenu _mainMenu;

        public IMainMenu GetImport()
        {
            return _mainMenu;
        }

        public void OnImportsSatisfied()
        {
            if (_mainMenu != null)
            {
                _mainMenu = new CrossDomainMainMenu(_mainMenu);
            }
        }
    }
}
