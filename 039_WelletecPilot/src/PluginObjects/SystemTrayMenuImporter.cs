using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер меню объекта в трее
    /// </summary>
    [ImportPartDefinitionType]
    internal class SystemTrayMenuImporter : IPartDefinitionImporter<IMenu<SystemTrayContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<SystemTrayContext>), AllowDefault = true)]
        private IMenu<SystemTrayContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<SystemTrayContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<SystemTrayContext> GetImport()
        {
            // Returns null when no add-in exports this tray menu. Otherwise it returns the wrapper
            // made in OnImportsSatisfied.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Only an imported menu gets wrapped. Null is kept so callers can skip the tray menu
            // extension.
            if (_menu != null)
                _menu = new CrossDomainMenu<SystemTrayContext>(_menu);
        }

        #endregion
    }
}
