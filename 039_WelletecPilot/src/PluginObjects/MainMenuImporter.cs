using System.ComponentModel.Composition;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер главного меню приложения
    /// </summary>
    [ImportPartDefinitionType]
    internal class MainMenuImporter : IPartDefinitionImporter<IMenu<MainViewContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [Import(typeof(IMenu<MainViewContext>), AllowDefault = true)]
        private IMenu<MainViewContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<MainViewContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<MainViewContext> GetImport()
        {
            // Returns null when no add-in exports a main menu. After composition, a non-null
            // result is the cross-domain wrapper.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The wrap happens after MEF has set the field. Null is left as is, meaning that no
            // add-in extends the main menu.
            if (_menu != null)
                _menu = new CrossDomainMenu<MainViewContext>(_menu);
        }

        #endregion
    }
}
