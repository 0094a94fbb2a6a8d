using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Импортер меню календаря запланированных объектов
    /// </summary>
    [ImportPartDefinitionType]
    internal class CalendarObjectsMenuImporter : IPartDefinitionImporter<IMenu<CalendarObjectsViewContext>>
    {
        /// <summary>
        /// Контекст, в котором было вызвано контекстное меню
        /// </summary>
        [System.ComponentModel.Composition.Import(typeof(IMenu<CalendarObjectsViewContext>), AllowDefault = true)]
        private IMenu<CalendarObjectsViewContext> _menu;

        #region Implementation of IPartDefinitionImporter<IMenu<CalendarObjectsViewContext>>

        /// <summary>
        /// Получить MEF - объект
        /// </summary>
        /// <returns>Объект</returns>
        public IMenu<CalendarObjectsViewContext> GetImport()
        {
            // Returns the add-in's menu exactly as MEF set it, because OnImportsSatisfied leaves
            // it unchanged. It returns null when no add-in exports this menu.
            return _menu;
        }

        /// <summary>
        /// Действие, выполняемое после загрузки плагинов
        /// </summary>
        public void OnImportsSatisfied()
        {
        }

        #endregion
    }
}
